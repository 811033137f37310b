/*
 * Shows a payment page in a web view and reacts to where that page navigates. The web view loads a
 * confirmation URL kept in preferences. Reaching the stored return URL opens the orders screen,
 * and any URL without "http" in it is handed to the device to open. Around it sit a bottom tab bar
 * whose taps ask the root page to navigate, and a category panel that slides in from the left and
 * lists categories and their children read from the local SQLite store.
 */
using Vallaza.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentView : ContentPage

    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Both URLs are read again each time the page appears, so changes saved to preferences
        /// after the page was built still take effect. The category list is then reloaded.
        /// </summary>
        protected override async void OnAppearing()
        {
            webs.Source = Preferences.Get("Confirmation_url_Payment", "");
            Return_url_NEW = Preferences.Get("Return_url_Payment", "");
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            await RefreshDataAsync_Categories_list();
        }
        ICommand shortPressCommand_selection;
        /// <summary>
        /// Runs when an item of the category panel is tapped, as on the sibling pages.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get => shortPressCommand_selection;
            set
            {
                shortPressCommand_selection = value;
                OnPropertyChanged("ShortPressCommandSelection");
            }
        }
        public async void OnItemSelected_list(object Sender)
        {
            Hide_category_panel();
            // The tapped label's Text carries the child category id. Convert.ToInt32 throws if
            // that text is not numeric.
            Preferences.Set("children_id", Convert.ToInt32(((Label)Sender).Text));
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        bool alive = false;
        string Return_url_NEW;
        readonly SQLiteAsyncConnection _connection;
        public PaymentView()
        {
            InitializeComponent();
            webs.Source = Preferences.Get("Confirmation_url_Payment", "");
            Return_url_NEW = Preferences.Get("Return_url_Payment", "");
            // The panel starts 500 units off-screen to the left and fully transparent, and stays
            // hidden until the home tab slides it in.
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;

            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (s, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // The timer callback runs once, as alive is false; the one-second gap leaves the
                // highlight visible before it resets.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (s, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);

            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (s, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
            };
            stckIvents.GestureRecognizers.Add(tapIvents);

            var tapBascket = new TapGestureRecognizer();
            tapBascket.Tapped += (s, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
            };
            stckBascket.GestureRecognizers.Add(tapBascket);
        }
        /// <summary>
        /// Puts the home tab back to its dimmed opacity and darker colour once the timer fires.
        /// </summary>
        bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }
        /// <summary>
        /// Waits 100 ms, then opens the popup without awaiting it.
        /// </summary>
        private async void Called(object sender, EventArgs args)
        {
            await Task.Delay(100);
            Navigation.PushPopupAsync(new Vallaza.Models.called_view(), true);
        }
        private async void OnSwiped(object Sender, EventArgs e)
        {
            Hide_category_panel();
        }
        /// <summary>
        /// Reverses the home tab's slide-in so the panel ends off-screen and transparent again. The
        /// list tap and a swipe both use it.
        /// </summary>
        public async Task Hide_category_panel()
        {
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        private async void webs_Navigated(object sender, WebNavigatedEventArgs e)
        {
            var url = e.Url;
            // The match is an exact string comparison. It does not return, so the scheme check
            // below still runs for the return URL.
            if (url == Return_url_NEW)
            {
                await RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            }
            if (url.IndexOf("http", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.OpenUri(new Uri(url));
                });
            }
        }
        async Task RefreshDataAsync_Categories_list()
        {
            // Nothing is loaded while offline, so the panel keeps whatever list it already had.
            if (CrossConnectivity.Current.IsConnected)
            {
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                    for (int j = 0; j < main_categories.Count; j++)
                    {
                        // Each top-level category gets its own query for the child rows whose
                        // parent_id equals its Id.
                        var children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[j].Id).Result;
                        for (int div_ch = 0; div_ch < children_list.Count; div_ch++)
                        {
                            // The child rows are already filtered by parent, so this check
                            // normally passes. Children is replaced with the whole child list, and
                            // a category with no child rows keeps its previous Children.
                            if (Convert.ToInt32(main_categories[j].Id) == Convert.ToInt32(children_list[div_ch].Parent_id))
                            {
                                main_categories[j].Children = children_list.ToList();
                            }
                        }
                    }
                    // If anything above throws, the catch below discards the error and this
                    // assignment is skipped.
                    Categories_List_left.ItemsSource = main_categories;
                }
                catch (Exception) { }
            }
        }
    }
}
