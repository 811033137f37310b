/*
 * Runs an orders screen with a bottom tab bar and a slide-in categories panel (FilterOverlay).
 * Each time the page appears, it marks the orders tab as active and refreshes the login. It then
 * asks the server for the status of open orders and unfinished payments kept in local SQLite,
 * loads categories with their children into the side list, and fills the order list;
 * pull-to-refresh repeats the status check and the list load. Taps on tabs, orders, payment
 * buttons and categories store an id in Preferences and then navigate through the app's MainPage.
 * The panel is hidden by sliding it 500 units left at zero opacity, and the home tab slides it
 * back in.
 */
using Vallaza.Models;
using Vallaza.ViewsPage;
using FFImageLoading;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orders_list : ContentPage
    {
        /// <summary>
        /// Local SQLite connection from the platform ISQLiteConnector service, used for the order
        /// and payment status queries.
        /// </summary>
        private readonly SQLite.SQLiteAsyncConnection _connection;
        [Obsolete]
        MainPage RootPage => Application.Current.MainPage as MainPage;
        private ICommand shortPressCommand_selection;
        private ICommand shortPressCommand_selection_CategoriesFlexLayout;
        public ICommand ShortPressCommandSelection
        {
            get
            {
                return this.shortPressCommand_selection;
            }
            set
            {
                // Assigning an instance equal to the current one raises no change notification;
                // new Command objects compare by reference, so each one assigned in
                // Menu_item_command raises it.
                if (object.Equals(this.shortPressCommand_selection, value))
                    return;
                this.shortPressCommand_selection = value;
                OnPropertyChanged("ShortPressCommandSelection");
            }
        }
        public ICommand ShortPressCommandSelectionCategories
        { 
            get { 
                return this.shortPressCommand_selection_CategoriesFlexLayout; 
            }
            set { 
                if (object.Equals(shortPressCommand_selection_CategoriesFlexLayout, value))
                    return;
                shortPressCommand_selection_CategoriesFlexLayout = value;
                OnPropertyChanged("ShortPressCommandSelectionCategories");
            }
        }
        /// <summary>
        /// Awaits the slide before clearing opacity, so the panel stays visible while it moves out.
        /// </summary>
        public async void Hide_category_panel()
        {
            await FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;
        }
        /// <summary>
        /// Readonly and false, so the timer callback that returns it never repeats.
        /// </summary>
        private readonly bool alive = false;
        public Orders_list()
        {
            // On iOS versions above 11, the home indicator is set to auto-hide on this page.
            if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major > 11)
            {
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }
           
            InitializeComponent();
            BindableLayout.SetItemTemplate(order_list, Order_template());
            Categories_List_left.ItemTemplate = CreateCategoryTemplate();
            // The slide is started without waiting, so the panel begins off-screen and transparent
            // before any tap.
            FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // Restores the dimmed home tab look after one second; the timer stops after its
                // first run, as alive is false.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                // Opacity and visibility are set before the slide so the panel is seen as it moves
                // in from the left edge.
                await FilterOverlay.TranslateTo(0, 0);
                return;
            };
            stckHome.GestureRecognizers.Add(tapHome);
            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                return;
            };
            stckOrders.GestureRecognizers.Add(tapOrders);
            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
                return;
            };
            stckIvents.GestureRecognizers.Add(tapIvents);
            var tapBascket = new TapGestureRecognizer();
            tapBascket.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
                return;
            };
            stckBascket.GestureRecognizers.Add(tapBascket);
            GetOrders_list();
        }
        /// <summary>
        /// Sets the home tab back to the same inactive opacity and color that OnAppearing gives it.
        /// </summary>
        bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }
        async Task Menu_item_command()
        {
            // Rebuilt on every appearance, so bindings to both commands get a fresh change
            // notification each time.
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }
        protected override async void OnDisappearing()
        {
            // The panel is closed on leaving so the page never reappears with it open.
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0);
        }
        protected override async void OnAppearing()
        {
            //Обновление при подтягивании
            PullToRefreshLayout.RefreshCommand = new Command(async () =>
            {
                PullToRefreshLayout.IsRefreshing = true;
                await GetOrders();
                await GetOrders_list();
                PullToRefreshLayout.IsRefreshing = false;
            });
            // Uses the saved login and password, falling back to a fixed default when either is
            // absent.
            InternetConnectGetPost.Async_Auorization_refresh(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
            stckIvents.Opacity = 0.8;
            stckBascket.Opacity = 0.8;
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            stckIvents.BackgroundColor = Color.FromHex("1a224d");
            stckBascket.BackgroundColor = Color.FromHex("1a224d");
            stckOrders.Opacity = 1;
            stckOrders.BackgroundColor = Color.FromHex("11183c");
            await Menu_item_command();
            // Statuses are refreshed before the orders are listed so the cards reflect the latest
            // server state.
            await GetOrders();
            await RefreshDataAsync_Categories_list();
            await GetOrders_list();
            InternetConnectGetPost.Refresh_firebase_id();
        }
        private async void Called(System.Object sender, EventArgs args)
        {
            // The short pause lets the tap finish before the popup opens.
            await Task.Delay(100);
            Navigation.PushPopupAsync(new called_view());
        }
        private async void Next_map(System.Object sender, EventArgs args)
        {
            await Task.Delay(100);
            await RootPage.NavigateFromMenu((int)MenuItemType.Map);
        }
        private void Click_orders(System.Object Sender, EventArgs e)
        {
            // The label's text must be the order id; it is stored under Order_view for the order
            // view page.
            string order_id = ((Label)Sender).Text;
            Preferences.Set("Order_view", order_id);
            RootPage.NavigateFromMenu((int)MenuItemType.View_perem);
        }
        private void Click_orders_buttom(System.Object Sender, EventArgs e)
        {
            // Here the order id comes from the button's CommandParameter instead of a label's
            // text.
            string order_id = ((Button)Sender).CommandParameter.ToString();
            Preferences.Set("Order_view", order_id);
            RootPage.NavigateFromMenu((int)MenuItemType.View_perem);
        }
        private async void GoMenu(System.Object sender, EventArgs args)
        {
            RootPage.NavigateFromMenu((int)MenuItemType.Home);
        }
        async Task GetOrders_list()
        {
            // The stored orders fill the list; with none, the "no orders yet" panel shows.
            await LoadDataAsync();
        }
        async Task GetOrders()
        {
            try
            {
                // Selects orders not yet in one of the final statuses (completed, cancelled,
                // deleted) and checks each one with the server in turn.
                var rows = _connection.QueryAsync<Orders>("select * from orders where status<>'Выполнен' and status<>'Отменен' and status<>'Удален'").Result;
                if (rows.Count > 0)
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        await InternetConnectGetPost.Check_orders_status(rows[i].Order_id.ToString());
                    }
                }
                // Payments that are neither canceled nor succeeded are checked against the server
                // by order id and payment id.
                var rows2 = _connection.QueryAsync<Payment>("select * from payment where status<>'canceled' and status<>'succeeded'").Result;
                if (rows2.Count > 0)
                {
                    for (int i = 0; i < rows2.Count; i++)
                    {
                        InternetConnectGetPost.Check_payment(rows2[i].Order_id.ToString(), rows2[i].Id.ToString());
                    }
                }

            }
            catch 
            {
            }
        }
        private async void next_step_payment(System.Object Sender, EventArgs e)
        {
            string order_id = ((Button)Sender).CommandParameter.ToString();
            // Resetting the flag first means the check below passes only if the payment call
            // writes the created value during this call, not from an earlier one.
            Preferences.Set("Return_post_Payment", "Платеж");
            await InternetConnectGetPost.step_payment(order_id);
            if(Preferences.Get("Return_post_Payment", "Платеж")== "Платеж создан")
            {
                RootPage.NavigateFromMenu((int)MenuItemType.PaymentYC);
            }
            else
            {
                // On any other result, the user gets an error alert and stays on this page.
                DisplayAlert("Ошибка при создании платежа", "", "OK");
            }
        }
        async void OnSwiped(System.Object Sender, EventArgs e)
        {
            Hide_category_panel();
        }
        /// <summary>Async list categories</summary>
        async Task RefreshDataAsync_Categories_list()
        {
            bool can_load_data = false;
            // The categories themselves come from local SQLite; with no connection, the list keeps
            // its previous items.
            if (CrossConnectivity.Current.IsConnected)
            {
                can_load_data = true;
            }
            else
            {
                can_load_data = false;
            }
            if (can_load_data)
            {
                SQLite.SQLiteAsyncConnection con = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    List<Categories> main_categories = con.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                    for (int i = 0; i < main_categories.Count; i++)
                    {
                        // Children are queried per parent id, so a category with three children
                        // makes one query returning three rows.
                        List<Categories_children> children_list = con.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id).Result;
                        for (int j = 0; j < children_list.Count; j++)
                        {
                            // The same child list is assigned once for each matching row, so any
                            // match attaches the whole list; with no children, Children is left as
                            // loaded.
                            if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[j].Parent_id))
                            {
                                main_categories[i].Children = children_list.ToList();
                            }
                        }
                    }

                    // Any failure in the queries leaves the side list unchanged.
                    Categories_List_left.ItemsSource = main_categories;
                }
                catch (Exception)
                {
                }
            }
        }
        public async void OnItemSelected_list(object Sender)
        {
            var label = (Label)Sender;
            Hide_category_panel();
            // The label's text must be a category id; non-numeric text throws a FormatException.
            int children_id = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        /// <summary>
        /// Does the same as OnItemSelected_list but leaves the categories panel open.
        /// </summary>
        async void Click_categories_list(object Sender)
        {
            int children_id = Convert.ToInt32(((Label)Sender).Text);
            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
    }
}
