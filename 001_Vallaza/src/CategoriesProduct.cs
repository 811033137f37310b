/*
 * Row type for a product_categories table that links a product id to a category id, with an
 * integer Position for ordering.
 */
using System.Runtime.Serialization;
using SQLite;

namespace Vallaza
{
    [DataContract]
    [Table("product_categories")]
    public class CategoriesProduct
    {
        [DataMember]
        public int Product_id { get; set; }

        [DataMember]
        public int Category_id { get; set; }

        [DataMember]
        public int Position { get; set; }       
    }
}
