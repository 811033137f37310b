/*
 * Row type for a type_Delivery table that describes one delivery option with its price, ordering
 * and integer flags.
 */
using System.Runtime.Serialization;
using SQLite;

namespace Vallaza
{
    [DataContract]
    [Table("type_Delivery")]
    public class Type_Delivery
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Free_from and Price are floats, unlike the string prices on products.
        /// </summary>
        [DataMember]
        public float Free_from { get; set; }

        [DataMember]
        public float Price { get; set; }

        [DataMember]
        public int Enabled { get; set; }

        [DataMember]
        public int Position { get; set; }

        [DataMember]
        public int Separate_payment { get; set; }

        [DataMember]
        public int Sale { get; set; }

        /// <summary>
        /// NamePrice has no DataMember, so DataContractSerializer skips it, though SQLite-net still
        /// maps it to a column.
        /// </summary>
        public string NamePrice { get; set; }
    }
}
