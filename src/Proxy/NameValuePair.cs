namespace ObdaDor.OutlookAddin.Proxy
{
    /// <summary>
    /// An option: Id is sent to the service, Name is shown to the user.
    /// </summary>
    public class NameValuePair
    {
        public NameValuePair(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
