using SQLite;

namespace Vallaza
{
    /// <summary>
    /// A basket line. The "basket" table holds exactly these five columns in this order, since
    /// lines are inserted with "insert into basket select ...".
    /// </summary>
    [Table("basket")]
    public class Basket
    {
        public int Id_product { get; set; }
        public int Count { get; set; }
        public string Date_add { get; set; }
        public string Comment { get; set; }
        public int Variants { get; set; }
    }

    /// <summary>
    /// A basket or order line joined with its product and variant, as the basket, checkout and
    /// order pages select it; Variants is the variant id and Cash the bonus points, when an account
    /// exists.
    /// </summary>
    public class Basket_views
    {
        public int Id_product { get; set; }
        public int Count { get; set; }
        public string Date_add { get; set; }
        public string Body { get; set; }
        public string Cash { get; set; }
        public string Comment { get; set; }
        public string Comments { get; set; }
        public int Variants { get; set; }
        public string Meta_title { get; set; }
        public string Meta_description { get; set; }
        public int Price { get; set; }
        public string Name { get; set; }
        public int Stock { get; set; }

        [Ignore]
        public Images Images_one { get; set; }
    }
}
