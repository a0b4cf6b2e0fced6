/*
 * Data contracts for a JSON reply that lists templates grouped by category: a top-level object
 * with errors and a result, the result holding user fields and an array of categories, and each
 * category holding its templates. Parse turns the whole tree into objects in one call, so the Name
 * in each DataMember attribute must match the JSON key exactly.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ObdaDor.OutlookAddin.Proxy
{
    [DataContract]
    public class CategorizedTemplates
    {
        [DataMember(Name = "errors")] public string[] Errors { get; set; }

        [DataMember(Name = "result")] public CategorizedTemplatesResult Result { get; set; }

        /// <summary>
        /// The string is written through a StreamWriter (UTF-8 by default) and the stream is
        /// rewound to 0 before reading. Without the Flush and the reset, the serializer would start
        /// at the end of the stream and read nothing. Malformed JSON throws a
        /// SerializationException.
        /// </summary>
        public static CategorizedTemplates Parse(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof (CategorizedTemplates));
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(json);
            writer.Flush();
            stream.Position = 0;
            return (CategorizedTemplates) serializer.ReadObject(stream);
        }
    }

    [DataContract]
    public class CategorizedTemplatesResult
    {
        [DataMember(Name = "email")] public string Email { get; set; }

        [DataMember(Name = "apiUserVID")] public string ApiUserVID { get; set; }

        /// <summary>
        /// A member missing from the JSON is left null, so code walking categories or templates has
        /// to allow for null arrays.
        /// </summary>
        [DataMember(Name = "templateCategories")] public TemplateCategory[] TemplateCategories { get; set; }
    }

    [DataContract]
    public class TemplateCategory
    {
        [DataMember(Name = "categoryName")] public string CategoryName { get; set; }

        [DataMember(Name = "i18nCategoryNameKey")] public string I18nCategoryNameKey { get; set; }

        [DataMember(Name = "categoryTemplates")] public Template[] CategoryTemplates { get; set; }
    }

    [DataContract]
    public class Template
    {
        [DataMember(Name = "templateName")] public string Name { get; set; }

        [DataMember(Name = "templateVID")] public string VID { get; set; }

        [DataMember(Name = "templateOwnerName")] public string OwnerName { get; set; }

        [DataMember(Name = "templateOwnerVID")] public string OwnerVID { get; set; }
    }
}
