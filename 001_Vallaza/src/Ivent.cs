/*
 * Plain data holder for a named item with annotation, image, url and module; every property is a
 * string except the integer Id.
 */
using System.Runtime.Serialization;

namespace Vallaza
{
    public class Ivent
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Annotation { get; set; }

        [DataMember]
        public string Visible { get; set; }

        [DataMember]
        public string Image { get; set; }

        /// <summary>
        /// Position is text here, so any ordering by it compares strings rather than numbers.
        /// </summary>
        [DataMember]
        public string Position { get; set; }

        [DataMember]
        public string Module { get; set; }

        [DataMember]
        public string Url { get; set; }

    }
}
