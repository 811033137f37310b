/*
 * Shows a contact page whose HTML body comes from the local SQLite table type_contact. When the
 * device is online, it posts a form request to the server, replaces that table with the JSON rows
 * returned, and shows the body again. Tapping the home tab slides in a category panel built from
 * the categories table. Picking a category stores its id in the "children_id" preference before
 * the root MainPage navigates to the product list. On each appearance the cached text is shown
 * before the network refresh starts, and leaving the page hides the panel and clears the text.
 */
using Vallaza.Models;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Plugin.Toast;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    [
        XamlCompilation(XamlCompilationOptions.Compile)
    ]
    public partial class Contact_page
    {
        /// <summary>
        /// Opened once in the constructor and shared by the cache read and the category list;
        /// RefreshDataAsync_Contact gets its own connection.
        /// </summary>
        SQLiteAsyncConnection _connection;

        [Obsolete]
        MainPage RootPage => Application.Current.MainPage as MainPage;

        ICommand _shortPressCommandSelection;
        /// <summary>
        /// The setter skips OnPropertyChanged when given the same instance; Menu_item_command
        /// assigns a fresh Command on each appearance, so the change is raised again each time.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get => _shortPressCommandSelection;
            set
            {
                if (Equals(_shortPressCommandSelection, value))
                {
                    return;
                }

                _shortPressCommandSelection = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the handler for taps in the category list, set to Click_categories_list.
        /// </summary>
        ICommand _shortPressCommandSelectionCategories;
        public ICommand ShortPressCommandSelectionCategories
        {
            get => _shortPressCommandSelectionCategories;
            set
            {
                if (Equals(_shortPressCommandSelectionCategories, value))
                {
                    return;
                }

                _shortPressCommandSelectionCategories = value;

                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stays false, so Reset_tab_highlight runs once per timer instead of repeating.
        /// </summary>
        private bool alive = false;

        /// <summary>
        /// Slides the panel 500 units left over 200 ms and only then makes it transparent;
        /// IsVisible is left true.
        /// </summary>
        public async Task Hide_category_panelAsync()
        {
            await FilterOverlay.TranslateTo(-500, 0, 200, null);
            FilterOverlay.Opacity = 0;
        }
        public Contact_page()
        {
            //for iPhone X 
            if (Device.RuntimePlatform == "iOS")
            {
                // A major version above 11 means iOS 12 or later.
                if (DeviceInfo.Version.Major > 11)
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
            }

            InitializeComponent();
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

            // The constructor cannot await, so the slide-out starts in the background while the
            // opacity drops to 0 at once.
            FilterOverlay.TranslateTo(-500, 0, 200, null);
            FilterOverlay.Opacity = 0;

            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (s, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");

                // The tap flashes the home tab brighter. After 0.5 s, Reset_tab_highlight restores 0.8
                // and the darker colour once, as alive is false.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), Reset_tab_highlight);
                // Opacity and visibility are restored before the slide, so the panel can be seen
                // while it moves from -500 to 0.
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200, null);//событие произойдет через 0 мс и продлится 200 мс

            };
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (s, e) =>
            {
                // Each bottom tab passes its MenuItemType as an int to the root page's menu
                // navigation.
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
        /// Timer callback: its return value decides whether Device.StartTimer calls it again.
        /// </summary>
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive; // True = Repeat again, False = Stop the timer
        }
        /// <summary>
        /// Waits 100 ms before pushing the called_view popup.
        /// </summary>
        private async void called(object sender, EventArgs args)
        {
            await Task.Delay(100);
            Navigation.PushPopupAsync(new called_view());
        }

        /// <summary>
        /// Contains no awaits, so both commands are assigned before the returned task completes.
        /// </summary>
        private async Task Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }

        protected async override void OnDisappearing()
        {
            // Hides the panel and resets the body to empty plain text, so the next visit shows
            // only what the cache or server provides.
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200, null);
            body_contact.Text = "";
            body_contact.TextType = TextType.Text;
        }
        protected async override void OnAppearing()
        {
            // The cached body is loaded in both branches. The refresh is not awaited, so the
            // category list loads while the request is still running.
            if (CrossConnectivity.Current.IsConnected)
            {
                AddListContact();
                RefreshDataAsync_Contact();

            }
            else
            {
                AddListContact();
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");
            }

            await Menu_item_command();
            await RefreshDataAsync_Categories_list();
        }

        private void AddListContact()
        {
            // Result blocks until the query ends. An empty table leaves the body as it was, which
            // is empty after OnDisappearing.
            var contacts = _connection.QueryAsync<Type_contact>("SELECT * FROM type_contact ").Result;
            if (contacts.Count > 0)
            {
                body_contact.TextType = TextType.Html;
                // Only the first row is shown, and its Body is rendered as HTML.
                body_contact.Text = contacts[0].Body;
            }
        }
        private async void OnSwiped(object Sender, EventArgs e)
        {
            // The swipe starts the slide-out without waiting for it.
            Hide_category_panelAsync();
        }
        private async Task RefreshDataAsync_Categories_list()
        {
            try
            {
                // A failing query leaves the previous ItemsSource in place, because the exception
                // is discarded.
                var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                Categories_List_left.ItemsSource = main_categories;
            }
            catch (Exception)
            {
            }
        }
        public async void OnItemSelected_list(object Sender)
        {
            // The tapped Label's Text holds the category id; for example "12" becomes 12.
            Label label = (Label)Sender;
            Hide_category_panelAsync();
            int children_id = Convert.ToInt32(label.Text);
            // The product list reads the selected category from the "children_id" preference, so this key
            // must be written before navigating.
            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        /// <summary>
        /// Does the same as OnItemSelected_list but leaves the panel where it is.
        /// </summary>
        private async void Click_categories_list(object Sender)
        {
            int children_id = Convert.ToInt32(((Label)Sender).Text);

            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }

        private async Task RefreshDataAsync_Contact()
        {
            // Set to 1 only when connectivity reports a connection; the request runs only in that
            // case.
            int connected = 0;
            if (CrossConnectivity.Current.IsConnected == false)
            {
                connected = 0;
            }
            else
            {
                connected = 1;
            }

            if (connected == 1)
            {

                // This local connection hides the field for the rest of the method.
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {

                    // The "avtorization" preference defaults to "1" when it has never been set.
                    string Key_m = Preferences.Get("avtorization", "1");
                    // The endpoint is the stored base link plus the pages script; the form asks
                    // for object "pages" with id 6.
                    Uri Url = new Uri(Preferences.Get("link_main", "") + "/application_v2/pages.php");
                    var client = new HttpClient();
                    var values = new[]
                    {
                        new KeyValuePair<string, string>("K_E_Y","YOUR_API_KEY" ),
                        new KeyValuePair<string, string>("endatas","0"),
                        new KeyValuePair<string, string>("id","6"),
                        new KeyValuePair<string, string>("key_m",Key_m),
                        new KeyValuePair<string, string>("object","pages")
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(Url, content).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();

                    // When the reply equals this fixed string, nothing is stored and the displayed
                    // text stays.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // The reply must be a JSON array of Type_contact; otherwise the catch
                        // below ends the refresh.
                        List<Type_contact> received_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Type_contact>>(response_string.ToString()).ToList();

                        ObservableCollection<Type_contact> received = new ObservableCollection<Type_contact>(received_list);

                        // Once the count key exists, the table is emptied before inserting, so
                        // rows are replaced rather than added. On the first run the rows are
                        // inserted directly. For example, three received rows store the count "3".
                        if (Preferences.ContainsKey("Count_Type_Contact") == true)
                        {
                            await _connection.QueryAsync<Type_contact>("SELECT * FROM type_contact");
                            Preferences.Set("Count_Type_Contact", received.Count.ToString());
                            await _connection.DeleteAllAsync<Type_contact>();
                            // The second argument runs the whole insert in one transaction.
                            await _connection.InsertAllAsync(received, true);
                        }
                        else
                        {
                            Preferences.Set("Count_Type_Contact", received.Count.ToString());
                            await _connection.InsertAllAsync(received);
                        }

                        // Reads back what was just stored, so the page shows the saved first row.
                        var contacts = _connection.QueryAsync<Type_contact>("SELECT * FROM type_contact ").Result;
                        if (contacts.Count > 0)
                        {
                            body_contact.TextType = TextType.Html;
                            body_contact.Text = contacts[0].Body;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
