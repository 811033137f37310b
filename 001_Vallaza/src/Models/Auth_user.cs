namespace Vallaza.Models
{
    /// <summary>
    /// The reply of user.php: the user's data on success, Sucess or Error text otherwise.
    /// </summary>
    public class Auth_user
    {
        public int Id { get; set; }
        public int Enabled { get; set; }
        public int User { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Adres { get; set; }
        public int Cash { get; set; }
        public string Sucess { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// The reply of order.php check_order: the order's status and whether it is paid ("1").
    /// </summary>
    public class CheckOrders
    {
        public int Id { get; set; }
        public string paid { get; set; }
        public string Status_name { get; set; }
    }
}
