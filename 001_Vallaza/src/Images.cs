using SQLite;

namespace Vallaza
{
    /// <summary>
    /// A product picture, stored in the "Images" table; Filename is shown through Url_product.
    /// </summary>
    [Table("Images")]
    public class Images
    {
        public int Id { get; set; }
        public int Product_id { get; set; }
        public string Name { get; set; }
        public string Filename { get; set; }
        public int Position { get; set; }
    }

    /// <summary>
    /// A banner of the home page carousel, stored in the "Baners" table.
    /// </summary>
    [Table("Baners")]
    public class Baners
    {
        public int Id { get; set; }
        public string Filename { get; set; }
        public int Position { get; set; }
        public string Url { get; set; }
        public string Text { get; set; }
        public string Header { get; set; }
    }

    /// <summary>
    /// A payment method, stored in the "type_payment" table; Description is HTML.
    /// </summary>
    [Table("type_payment")]
    public class Type_payment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
