using SQLite;

namespace Vallaza
{
    /// <summary>
    /// An order placed from this device, stored in the "orders" table under the server's order id.
    /// </summary>
    [Table("orders")]
    public class Orders
    {
        public int Order_id { get; set; }
        public string Date_add { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string Streets { get; set; }
        public string Comments { get; set; }
        public int Payment { get; set; }
        public int Delivery { get; set; }
        public float Sum_payment { get; set; }
        public int Count_product { get; set; }
        public string Status { get; set; }
        public string Status_payment { get; set; }
    }

    /// <summary>
    /// One line of an order, stored in the "order_products" table; Id_order is the server's id.
    /// </summary>
    [Table("order_products")]
    public class Order_products
    {
        public string Id_order { get; set; }
        public int Id_product { get; set; }
        public int Variant_Id { get; set; }
        public int Count { get; set; }
        public string Comments { get; set; }
        public string Date_add { get; set; }
    }

    /// <summary>
    /// An online payment of an order, stored in the "payment" table under the payment's id.
    /// </summary>
    [Table("payment")]
    public class Payment
    {
        public string Id { get; set; }
        public string Order_id { get; set; }
        public string Status { get; set; }
        public string Status_text { get; set; }
    }
}
