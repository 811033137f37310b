using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOrders : ContentPage
    {
        /// <summary>
        /// Sets no BindingContext; ListName and ShortPressCommandSelection bindings need one
        /// assigned elsewhere.
        /// </summary>
        public AddOrders()
        {
            // Builds the XAML tree, including the x:Reference named nAddOrders used by dish
            // buttons.
            InitializeComponent();
        }
    }
}
