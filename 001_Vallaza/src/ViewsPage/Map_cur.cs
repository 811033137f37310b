using Xamarin.Forms;

namespace Vallaza.ViewsPage
{
    /// <summary>
    /// The map section of the menu (MenuItemType.Map).
    /// </summary>
    public class Map_cur : ContentPage
    {
        public Map_cur()
        {
            Title = "Карта";
        }
    }
}
