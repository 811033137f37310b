/*
 * Drives a delivery-info page with a slide-in category panel and a bottom tab bar. When the page
 * appears and a connection exists, it binds the category tree from local SQLite. It then fills the
 * delivery list in one of two ways: from the cached type_Delivery table followed by a server
 * refresh when the "Count_Type_Delivery" preference exists, or otherwise by posting to
 * delivery.php, storing the reply and binding it. Tapping the home tab slides the category panel
 * in, and choosing a child category stores its id and navigates through the root MainPage. Leaving
 * the page hides the panel and clears the delivery list.
 */
using Vallaza.Models;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Delivery_page : ContentPage
    {
        /// <summary>
        /// Set in the constructor and used by AddListDelivery; the two refresh methods declare
        /// their own local connection that shadows this field.
        /// </summary>
        SQLiteAsyncConnection _connection;
        private readonly bool alive = false;
        private ICommand vw;
        /// <summary>
        /// Short-press command for category items, assigned in Menu_item_command. The setter
        /// ignores equal values, so OnPropertyChanged fires only when a different command instance
        /// arrives.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get => vw;
            set
            {
                if (Equals(vw, value))
                {
                    return;
                }

                vw = value;
                OnPropertyChanged();
            }
        }
        private ICommand vx;
        /// <summary>
        /// Uses the same change-notifying setter as ShortPressCommandSelection.
        /// </summary>
        public ICommand ShortPressCommandSelectionCategories
        {
            get => vx;
            set
            {
                if (Equals(vx, value))
                {
                    return;
                }

                vx = value;
                OnPropertyChanged();
            }
        }

        [Obsolete]
        private MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;
        public async Task Hide_category_panel()
        {
            // Slides the panel 500 units left over 200 ms, then makes it transparent.
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        public Delivery_page()
        {
            // The home indicator is hidden only on iOS major versions above 11.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceInfo.Version.Major > 11)
                {
                    On<iOS>().SetPrefersHomeIndicatorAutoHidden(true);
                }
            }
            InitializeComponent();

            // Starts the panel off-screen and transparent so the home tab can slide it in from x =
            // -500.
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
            // The connection comes from the platform's ISQLiteConnector dependency service.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // The highlight is reset one second later; Reset_tab_highlight returns alive, which is
                // false, so the timer fires once.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                // Opacity and visibility are restored before the slide so the panel is seen moving
                // in to x = 0.
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);


            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (sender, e) =>
            {
                // Each of the other three tabs passes a MenuItemType value, cast to int, to
                // NavigateFromMenu.
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);

            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
            };
            stckIvents.GestureRecognizers.Add(tapIvents);
            var tapBascket = new TapGestureRecognizer();
            tapBascket.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
            };
            stckBascket.GestureRecognizers.Add(tapBascket);
        }
        /// <summary>
        /// Timer callback that restores the home tab's resting opacity of 0.8 and its background
        /// color.
        /// </summary>
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }

        /// <summary>
        /// Runs on every connected OnAppearing. A new Command never equals the old one, so bindings
        /// are notified each time.
        /// </summary>
        private async Task Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
        }
        /// <summary>
        /// Waits 100 ms before pushing called_view as a popup.
        /// </summary>
        async void called(object sender, System.EventArgs args)
        {
            await Task.Delay(100);
            Navigation.PushPopupAsync(new called_view());
        }
        private void AddListDelivery()
        {
            // Reads every cached delivery type synchronously through Result and binds them
            // directly.
            List<Type_Delivery> delivery_types = _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_Delivery ").Result;

            Delivery_list.ItemsSource = delivery_types;
        }
        protected override async void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
            // Clears the list so the next appearance rebinds it from the cache or the server.
            Delivery_list.ItemsSource = "";
        }
        protected override async void OnAppearing()
        {
            // Without a connection only a toast is shown, and nothing is loaded.
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");
            }
            else
            {
                await Menu_item_command();
             await   RefreshDataAsync_Categories_list();
                // RefreshDataAsync_Delivery sets this preference after a download, so its presence
                // is taken as a filled cache. Cached rows are shown first, then
                // InternetConnectGetPost refreshes them.
                if (Preferences.ContainsKey("Count_Type_Delivery"))
                {
                    AddListDelivery();
                    await InternetConnectGetPost.RefreshDataAsyncDelivery();
                }
                else
                {
                    // This call is not awaited, so OnAppearing returns while the download
                    // continues.
                    RefreshDataAsync_Delivery();
                }
            }
        }

        async void OnSwiped(object Sender, EventArgs e)
        {
            Hide_category_panel();
        }
        public async void OnItemSelected_list(object Sender)
        {
            // The sender must be a Label whose Text holds the numeric child id; non-numeric text
            // makes Convert.ToInt32 throw.
            Label lbl = (Label)Sender;
            Hide_category_panel();
            int children_id = Convert.ToInt32(lbl.Text);
            // The chosen category id is handed to the product list through preferences.
            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        private async Task RefreshDataAsync_Categories_list()
        {
            // connected becomes 1 only when CrossConnectivity reports a connection; otherwise the
            // method does nothing.
            int connected = 0;
            if (!CrossConnectivity.Current.IsConnected)
            {
                connected = 0;
            }
            else
            {
                connected = 1;
            }
            if (connected == 1)
            {
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                // Any failure in querying or binding is swallowed by the empty catch, which leaves
                // the panel's items unchanged.
                try
                {
                    // Builds a two-level tree in which each top-level category's children are
                    // queried by its Id.
                    List<Categories> main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;

                    for (int index = 0; index < main_categories.Count; index++)
                    {
                        List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[index].Id).Result;

                        for (int ind = 0; ind < children_list.Count; ind++)
                        {
                            // The query already filters by parent_id, so this check matches every
                            // row. Children becomes a copy of the full child list, for example
                            // assigned three times for three children, and stays unassigned when
                            // there are none.
                            if (Convert.ToInt32(main_categories[index].Id) == Convert.ToInt32(children_list[ind].Parent_id))
                            {
                                main_categories[index].Children = new List<Categories_children>(children_list);
                            }

                        }
                    }
                    Categories_List_left.ItemsSource = main_categories;

                }
                catch (Exception)
                {
                }
            }
        }
        private async Task RefreshDataAsync_Delivery()
        {
            int connected = 0;
            if (!CrossConnectivity.Current.IsConnected)
            {
                connected = 0;
            }
            else
            {
                connected = 1;
            }
            if (connected == 1)
            {
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // The authorization key defaults to "1" when the preference is missing.
                    string avtorization = Preferences.Get("avtorization", "1");

                    // The base URL comes from the link_main preference. If it is empty, the Uri
                    // constructor throws and the catch ends the refresh silently.
                    Uri uri_upload = new Uri(Preferences.Get("link_main", "") + "/application_v2/delivery.php");

                    HttpClient Client = new HttpClient();
                    // The form-encoded fields are posted to delivery.php.
                    var values = new FormUrlEncodedContent(new[]
                    {
                                new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                new KeyValuePair<string, string>("endatas", "0"),
                                new KeyValuePair<string, string>("key_m", avtorization),
                                new KeyValuePair<string, string>("object", "pages"),
                    });

                    HttpResponseMessage response = await Client.PostAsync(uri_upload, values).ConfigureAwait(true);
                    string response_string = await response.Content.ReadAsStringAsync();

                    // A body equal to this fixed marker string is treated as no data. Any other
                    // body is parsed as a JSON array of Type_Delivery.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {

                        List<Type_Delivery> received_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Type_Delivery>>(response_string.ToString());
                        var received = new System.Collections.ObjectModel.ObservableCollection<Type_Delivery>(received_list);

                        // When a cache already exists, the table is emptied before inserting, so
                        // rows are replaced rather than added; on first run they are inserted
                        // directly. Both branches store the received count as text, for example
                        // "4" for four types.
                        if (Preferences.ContainsKey("Count_Type_Delivery"))
                        {
                            await _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_Delivery");

                            Preferences.Set("Count_Type_Delivery", received.Count.ToString());
                            await _connection.DeleteAllAsync<Type_Delivery>();
                            // Passing true runs the inserts inside a single transaction.
                            await _connection.InsertAllAsync(received, true);
                        }
                        else
                        {
                            Preferences.Set("Count_Type_Delivery", received.Count.ToString());
                            await _connection.InsertAllAsync(received, true);
                        }


                        // The table is re-read so the list shows what was actually stored.
                        List<Type_Delivery> delivery_types = _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_Delivery ").Result;

                        Delivery_list.ItemsSource = delivery_types;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
