/*
 * Runs the app's main menu page: a category list, a rotating banner strip, a slide-in category
 * panel and a bottom tab bar. Categories and banners are cached in SQLite; each time the page
 * appears it binds the cached rows and, when online, reloads both from the server, rewrites the
 * tables and binds again. A 5-second timer started in the constructor scrolls the banners, using
 * the "Count_Baners" preference written by the banner download. Taps, selections and the commands
 * set in Menu_item_command store a category id in Preferences and navigate through the root
 * MainPage.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Vallaza.Converters;
using Plugin.Toast;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Vallaza.Models;
using Vallaza.Views;
using Newtonsoft.Json;
using SQLite;

namespace Vallaza.ViewsPage
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Menu_main : ContentPage
    {
        /// <summary>
        /// Obtained once in the constructor and shared by the cache readers;
        /// RefreshDataAsync_Categories opens its own local connection under the same name instead.
        /// </summary>
        SQLiteAsyncConnection _connection;
        int start = 0;
        bool sw_en = false;
        /// <summary>
        /// Backing field of ShortPressCommandSelection.
        /// </summary>
        System.Windows.Input.ICommand adn;
        System.Windows.Input.ICommand ado;
        /// <summary>
        /// Only raises PropertyChanged when a different command is assigned, so bound views see the
        /// command set later by Menu_item_command.
        /// </summary>
        public System.Windows.Input.ICommand ShortPressCommandSelection
        {
            get => adn;
            set
            {
                if (Equals(adn, value))
                    return;
                adn = value;
                OnPropertyChanged(nameof(ShortPressCommandSelection));
            }
        }
        /// <summary>
        /// Same pattern as ShortPressCommandSelection, for the category tiles handled by
        /// Click_categories.
        /// </summary>
        public System.Windows.Input.ICommand ShortPressCommandSelectionCategories
        {
            get => ado;
            set
            {
                if (Equals(ado, value))
                    return;
                ado = value;
                OnPropertyChanged(nameof(ShortPressCommandSelectionCategories));
            }
        }
        /// <summary>
        /// Index of the banner OnTimerTick last scrolled to.
        /// </summary>
        int scrol_activ = 0;
        /// <summary>
        /// The app's main page cast with "as", so it is null when the main page is not a MainPage;
        /// every tab and category navigation goes through it.
        /// </summary>
        [Obsolete]
        MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;
        /// <summary>
        /// Slides the panel 500 units left over 200 ms, then makes it transparent; being async
        /// void, callers continue without waiting for the animation.
        /// </summary>
        public async void Hide_category_panel()
        {
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        /// <summary>
        /// Returned by OnTimerTick; while it is true the banner timer keeps repeating.
        /// </summary>
        bool alive = true;
        public Menu_main()
        {
            // Auto-hides the home indicator only on iOS with a major version above 11.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major > 11)
            {
                On<Xamarin.Forms.PlatformConfiguration.iOS>().SetPrefersHomeIndicatorAutoHidden(true);
            }
            InitializeComponent();
            InternetConnectGetPost.Refresh_firebase_id();
            // Starts the panel off-screen and transparent; the animation is not awaited, so the
            // constructor carries on.
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
            #region Stac_menu
            // The home tab opens the category panel instead of navigating.
            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // Reverts the home tab highlight after a second via Reset_tab_highlight.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                // Opacity and visibility are restored before the slide-in, otherwise the panel
                // would move while invisible.
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);
            var tapOrders = new TapGestureRecognizer();
            // The orders, events and basket tabs each navigate to their own menu item through
            // RootPage.
            tapOrders.Tapped += (sender, e) =>
            {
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
            #endregion

            #region SQLITE
            // The platform-specific connector supplies the connection used by every cache query in
            // this page.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            #endregion
            if (start == 0)
            {
                // Banner rotation; the timer repeats every 5 seconds for as long as OnTimerTick
                // returns true.
                Device.StartTimer(TimeSpan.FromSeconds(5), OnTimerTick);
            }
            
        }
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            // Returning false stops this timer after its first run, so the home tab is reset to
            // its idle look once after a tap; alive keeps the banner timer going.
            return false;
        }
        /// <summary>
        /// Creates new Command objects each time; Command compares by reference, so each call
        /// counts as a change and raises PropertyChanged.
        /// </summary>
        void Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories);
        }
        /// <summary>
        /// Hides the category panel whenever the page is left, so it is closed when the page shows
        /// again.
        /// </summary>
        protected async override void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
        }
        /// <summary>
        /// Compares the version code built into the app resources with the "app_version_code"
        /// preference (default "0"); for example built-in 12 and stored 13 show the
        /// outdated-version alert, while stored 12 shows nothing. Convert.ToInt32 throws if either
        /// value is not numeric.
        /// </summary>
        public void Versions()
        {

            if (System.Convert.ToInt32((string)(OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["Version_code"]) < System.Convert.ToInt32(Preferences.Get("app_version_code", "0")))
            {
                DisplayAlert("Важно!", "Версия приложения устарела!Обновите приложение!", "Ок");
            }
        }
        #region onappeartshe
        protected async override void OnAppearing()
        {
            indicator_load.IsRunning = true;
            Versions();
            #region Notification

            // A pending notification type is handled once: "status" opens orders, "ivents" opens
            // events, any other non-"0" value only gets cleared, and the key is reset to "0".
            if (Preferences.Get("type_notification", "0") != "0")
            {
                if (Preferences.Get("type_notification", "0") == "status")
                {
                    RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                }
                if (Preferences.Get("type_notification", "0") == "ivents")
                {
                    RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
                }
                Preferences.Set("type_notification", "0");
            }
            #endregion
            // Puts the tab bar back to its idle look with home highlighted, since other pages may
            // have been shown.
            stckOrders.BackgroundColor = Color.FromHex("1a224d");
            stckIvents.BackgroundColor = Color.FromHex("1a224d");
            stckBascket.BackgroundColor = Color.FromHex("1a224d");
            stckIvents.Opacity = 0.8;
            stckBascket.Opacity = 0.8;
            stckOrders.Opacity = 0.8;
            stckHome.Opacity = 1;
            // Offline, the user is warned and the lists are built from the cache with child
            // categories attached; online, the cache is bound first so lists appear before the
            // network calls finish.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!", Plugin.Toast.Abstractions.ToastLength.Short);
                DisplayAlert("Нет соединения с интернетом", "Попробуйте повторить позже!", "OK");
                await RefreshDataAsync_banners_categories();
            }
            else
            {
                
                await AddListCategories();
                await RefreshDataAsync_Categories();
                await InternetConnectGetPost.RefreshDataAsyncCategoriesProduct();
                InternetConnectGetPost.Refresh_firebase_id();
                // Re-authorizes with the stored login and password, using "11" for either when it
                // is missing.
                InternetConnectGetPost.Async_Auorization_refresh(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
                InternetConnectGetPost.RefreshDataAsync_Product();
            }
            
            // Clears the parent id that Open_category stores before opening a submenu.
            Preferences.Set("Menu_children",0);
            Menu_item_command();
            base.OnAppearing();
            indicator_load.IsRunning = false;
        }
        #endregion
        /// <summary>
        /// Opens called_view as a popup through the Rg popup navigation extension.
        /// </summary>
        private async void called(object sender, EventArgs args)
        {
            Task.Delay(100);
            Navigation.PushPopupAsync(new called_view(), true);
        }
        /// <summary>
        /// Shows CreditCardPage as a modal page.
        /// </summary>
        private async void card(object sender, EventArgs args)
        {
            Task.Delay(100);
            Navigation.PushModalAsync(new CreditCardPage());
        }
        #region ListCategories
        /// <summary>
        /// Binds cached rows as they are, without attaching child lists; categories and banners
        /// have separate try blocks, so a failed category query still lets banners load.
        /// </summary>
        async Task AddListCategories()
        {
            try
            {
                List<Categories> categories_list = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                Categories_List2.ItemsSource = categories_list;
                Categories_List_left.ItemsSource = categories_list;
            }
            catch (Exception)
            {

            }
            try
            {
                List<Baners> baners = _connection.QueryAsync<Baners>("SELECT * FROM Baners ").Result;
                banner_view.ItemsSource = baners;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Fills each category's Children with the rows whose parent_id equals its Id, then binds
        /// both lists. For a category with Id 5 and two child rows with parent_id 5, Children gets
        /// those two; with no matching rows Children stays as it was read.
        /// </summary>
        async Task RefreshDataAsync_banners_categories()
        {
            #region Категории
            List<Categories> main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
            for (int i = 0; i < main_categories.Count; i++)
            {
                List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id).Result;
                for (int j = 0; j < children_list.Count; j++)
                {
                    if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[j].Parent_id))
                    {
                        main_categories[i].Children = children_list.ToList();
                    }
                }
            }
            Categories_List2.ItemsSource = main_categories;
            Categories_List_left.ItemsSource = main_categories;
            #endregion
        }
        bool OnTimerTick()
        {
            // Advances the banner index and wraps it to 0 past the last one, based on the stored
            // "Count_Baners". With a count of 3 the index runs 0, 1, 2, 0: at index 2 the test is 3
            // - 1 < 3, so it wraps. With a count of 0 or 1 the index always stays 0.
            if (Convert.ToInt32(Preferences.Get("Count_Baners", "0")) - 1 < scrol_activ + 1)
            {
                scrol_activ = 0;
            }
            else
            {
                scrol_activ = scrol_activ + 1;
            }
            banner_view.ScrollTo(scrol_activ, position: ScrollToPosition.MakeVisible, animate: true);
            return alive;
        }
        /// <summary>
        /// When online, downloads the categories, replaces the categories and children tables,
        /// attaches children as in RefreshDataAsync_banners_categories, then downloads the banners
        /// and binds everything. Any exception is swallowed, so the lists keep whatever
        /// AddListCategories bound.
        /// </summary>
        async Task RefreshDataAsync_Categories()
        {
            int Id_type_page_title_bar = 0;
            #region inetrnet_connecting

            #region proverka_interneta_budet_li_wifi
            if (!CrossConnectivity.Current.IsConnected)
            {

                Id_type_page_title_bar = (int)ItemsView_load.No_internet_wifi;
            }
            else
            {

                Id_type_page_title_bar = (int)ItemsView_load.WIFI;
            }
            #endregion

            if (Id_type_page_title_bar == (int)ItemsView_load.WIFI)
            {

                SQLite.SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    // Authorization key from "avtorization", "1" when not set; the server base
                    // address comes from "link_main".
                    string key_m = Preferences.Get("avtorization", "1");
                    var uri = new Uri(Preferences.Get("link_main", "") + "/application_v2/categories.php");

                    HttpClient client = new HttpClient();
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                        new KeyValuePair<string, string>("endatas", "6"),
                         new KeyValuePair<string, string>("key_m", (key_m))
                    });

                    var response = await client.PostAsync(uri, content);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to this fixed string means no data; then nothing is deleted,
                    // downloaded or bound.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var categories_list = JsonConvert.DeserializeObject<List<Categories>>(response_string.ToString()).ToList();
                        ObservableCollection<Categories> received = new ObservableCollection<Categories>(categories_list);
                        
                       
                            // Both tables are emptied before reinserting, so categories and
                            // children missing from the reply disappear from the cache.
                            Preferences.Set("Count_Categories", received.Count.ToString());
                            await _connection.DeleteAllAsync<Categories>();
                            await _connection.DeleteAllAsync<Categories_children>();

                            for (int i = 0; i < received.Count; i++)
                            {
                                // Only Id, Parent_id, Name, Url and Image are copied into the
                                // stored parent row; its children are stored as separate rows
                                // below.
                                var ans_item = new Categories()
                                {
                                    Id = received[i].Id,
                                    Parent_id = received[i].Parent_id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image,
                                };

                                if (received[i].Children != null)
                                {
                                    // Children come nested in each category of the reply and are
                                    // inserted in one transaction (second argument true); an empty
                                    // or null list inserts nothing.
                                    ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                    if (received_children.Count > 0)
                                    {
                                        await _connection.InsertAllAsync(received_children, true);
                                    }
                                }

                                await _connection.InsertAsync(ans_item);
                            }
                        // Reads the tables back so the bound categories carry the Children lists
                        // built from stored rows.
                        List<Categories> main_categories = await _connection.QueryAsync<Categories>("SELECT * FROM categories ");
                        for (int i = 0; i < main_categories.Count; i++)
                        {
                            List<Categories_children> children_list = await _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id);
                            for(int j=0;j< children_list.Count; j++)
                            {
                                if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[j].Parent_id))
                                {
                                    main_categories[i].Children = children_list.ToList();
                                }
                            }
                            
                        }
                        #region Banner

                        string key_m_baner = Preferences.Get("avtorization", "1");
                        var uri_baner = new Uri(Preferences.Get("link_main", "") + "/application_v2/pages.php");

                        HttpClient client_baner = new HttpClient();
                        var content_baner = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                        new KeyValuePair<string, string>("key_m", key_m_baner),
                        new KeyValuePair<string, string>("object", "banera"),
                    });

                        var response_baner = await client_baner.PostAsync(uri_baner, content_baner);
                        var response_string_baner = await response_baner.Content.ReadAsStringAsync();
                        // If the banner reply is the no-data string, the cached banners and
                        // "Count_Baners" stay as they were, but the categories are still bound
                        // below.
                        if (response_string_baner.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                        {
                            var baners_list = JsonConvert.DeserializeObject<List<Baners>>(response_string_baner.ToString()).ToList();
                            ObservableCollection<Baners> received_baner = new ObservableCollection<Baners>(baners_list);
                            // OnTimerTick wraps on this count: with 4 banners the scroll index
                            // cycles 0, 1, 2, 3, 0.
                            Preferences.Set("Count_Baners", received_baner.Count.ToString());
                            await _connection.DeleteAllAsync<Baners>();
                            await _connection.InsertAllAsync(received_baner, true);
                            List<Baners> baners = _connection.QueryAsync<Baners>("SELECT * FROM Baners ").Result;
                            banner_view.ItemsSource = baners;
                        }
                        #endregion

                        #region заполнение категории по добавлении
                        Categories_List2.ItemsSource = main_categories;
                        Categories_List_left.ItemsSource = main_categories;
                        #endregion
                    }
                }
                catch (Exception es)
                {
                }
            }

            #endregion
        }
        #endregion
        /// <summary>
        /// Image loading events are handled with no action.
        /// </summary>
        private void ImageWave_Finish(object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
        }

        private void ImageWave_DownloadStarted(object sender, FFImageLoading.Forms.CachedImageEvents.DownloadStartedEventArgs e)
        {
          
        }
        #region Мен
        [Obsolete]
        async void OnItemSelected(object sender, SelectionChangedEventArgs e)
        {
            Open_category(e.CurrentSelection.FirstOrDefault() as Categories);
        }

        [Obsolete]
        async void Open_category(Categories section)
        {
            if (section.Children != null)
            {
                if (section.Children.Count > 0)
                {
                    Preferences.Set("Menu_children", section.Id);
                   
                    await RootPage.NavigateFromMenu((int)MenuItemType.submenu);
                }
            }
            else
            {
                Preferences.Set("children_id", section.Id);
                await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
            }
        }

        [Obsolete]
        public async void OnItemSelected_list(object Sender)
        {
            Label button = (Label)Sender;
            Hide_category_panel();
            int id_list = Convert.ToInt32(button.Text);
            Preferences.Set("children_id", id_list);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        [Obsolete]
        void Click_categories(object Sender)
        {
            // Same hidden Id label as in the side list; its binding context is the tile's
            // category, opened by the rule of OnItemSelected.
            Open_category((Categories)((Label)Sender).BindingContext);
        }
        /// <summary>
        /// A swipe on the panel closes it.
        /// </summary>
        async void OnSwiped(object Sender, EventArgs e)
        {
          
            Hide_category_panel();
        }
        #endregion
    }
}
