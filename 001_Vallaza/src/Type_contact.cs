/*
 * Row type for a type_contact table that holds a titled page with url, meta fields, body and
 * header, placed by Menu_id and Position.
 */
using System.Runtime.Serialization;
using SQLite;

namespace Vallaza
{
    [DataContract]
    [Table("type_contact")]
    public class Type_contact
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Meta_title { get; set; }

        [DataMember]
        public string Meta_description { get; set; }

        [DataMember]
        public string Meta_keywords { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public int Menu_id { get; set; }

        [DataMember]
        public int Position { get; set; }

        /// <summary>
        /// Visible is an integer here, while Ivent and Product keep Visible as a string, so
        /// comparisons differ between them.
        /// </summary>
        [DataMember]
        public int Visible { get; set; }

        [DataMember]
        public string Header { get; set; }
    }
}
