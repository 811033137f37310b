using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Toast;
using Vallaza.ViewModels;
using Rg.Plugins.Popup.Services;
using Vallaza.PopUpPage;
using static Vallaza.DB.DataBank;
using Vallaza.DB;
using Plugin.Connectivity;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Vallaza.Data.API;
using FFImageLoading;
using FFImageLoading.Work;
using SQLite;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orders_list : ContentPage
    {
        private SQLiteAsyncConnection _con;
        public Orders_list()
        {
            InitializeComponent();
            _con = DependencyService.Get<ISQLiteDb>().GetConnection();
            // These table creations are not awaited, so the constructor returns before the tables
            // exist; queries issued right after construction may run first.
            _con.CreateTableAsync<Games>();
            _con.CreateTableAsync<Valutes>();
            _con.CreateTableAsync<Siteinfos>();
        }

        private DataTemplate CreateOrderItemTemplate()
        {
            // The factory runs once per displayed item, so each card gets its own controls and its
            // own label to pass on tap.
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    BackgroundColor = Color.Transparent
                };

                var layout = new StackLayout
                {
                    Padding = new Thickness(0)
                };
                layout.SetValue(global::XamEffects.TouchEffect.ColorProperty, Color.LightGray);

                var nameButton = new Button
                {
                    FontFamily = "Lobster",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                    Opacity = 3,
                    Margin = new Thickness(0),
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                    HorizontalOptions = LayoutOptions.Start
                };
                nameButton.SetBinding(Button.TextProperty, "Name");

                // Invisible but kept in the tree so the Id travels with the card.
                var idLabel = new Label
                {
                    StyleId = "Id",
                    FontFamily = "Lobster",
                    IsVisible = false,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                idLabel.SetBinding(Label.TextProperty, "Id");

                // The command is bound to nOrders as source rather than to the item's binding
                // context, so every card routes taps to the same selection command.
                layout.SetBinding(global::TouchEffect.TouchEff.CommandProperty, new Binding("ShortPressCommandSelection", source: nOrders));
                // The command parameter is the hidden label itself, not its text, so the handler
                // receives the Label and must read its bound Id from it.
                layout.SetValue(global::TouchEffect.TouchEff.CommandParameterProperty, idLabel);

                layout.Children.Add(nameButton);
                layout.Children.Add(idLabel);
                card.Content = layout;
                return card;
            });
        }
    }
}
