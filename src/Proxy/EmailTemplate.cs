/*
 * Immutable view of one template: it stores group, owner, id and name, and works out the display
 * strings once in the constructor.
 */
namespace ObdaDor.OutlookAddin.Proxy
{
    public class EmailTemplate
    {
        public string Group { get; private set; }
        public string GroupDisplay { get; private set; }
        public string TemplateId { get; private set; }
        public string Name { get; private set; }
        public string NameDisplay { get; private set; }
        public string TemplateOwner { get; private set; }

        public EmailTemplate(string group, string templateOwner, string templateId, string name)
        {
            Group = group;
            TemplateOwner = templateOwner;
            TemplateId = templateId;
            Name = name;
            GroupDisplay = Group;
            NameDisplay = Name;

            // For example, name "Intro" with owner "Team" displays as "Intro (Team)"; a null,
            // empty or whitespace owner leaves NameDisplay equal to Name.
            if(!string.IsNullOrWhiteSpace(TemplateOwner))
            {
                NameDisplay = NameDisplay + string.Format(" ({0})", TemplateOwner);
            }
        }
    }
}
