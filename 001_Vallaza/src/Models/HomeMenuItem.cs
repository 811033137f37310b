namespace Vallaza.Models
{
    /// <summary>
    /// The pages MainPage.NavigateFromMenu opens. Each value is fixed; the last five name the
    /// cases the pages open from their tabs and category lists.
    /// </summary>
    public enum MenuItemType
    {
        Home = 0,
        Ivents = 1,
        Vallaza = 2,
        Payment = 3,
        Contact = 4,
        Support = 5,
        Bronirovanie = 6,
        Contact_po = 7,
        Popup_window = 8,
        Link = 9,
        View_perem = 10,
        Ivent_Prew = 11,
        orders_restart = 12,
        Settings = 13,
        Map = 14,
        PaymentYC = 15,

        menu_actions = Ivents,
        submenu = Payment,
        menu_list = Contact,
        Bascket_gl = Contact_po,
        mOrder_en = Link,
    }

    /// <summary>
    /// An item of the drawer.
    /// </summary>
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>
    /// Whether Menu_main loads its lists from the server or, offline, from the local tables.
    /// </summary>
    public enum ItemsView_load
    {
        No_internet_wifi,
        WIFI,
    }
}
