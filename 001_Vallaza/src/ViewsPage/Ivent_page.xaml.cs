/*
 * Shows a list of offers stored as Ivent rows, with a slide-in category panel and a bottom menu of
 * four buttons. On appearing, the page marks its own menu button as active and builds the two
 * commands that the category lists bind to. It then loads categories with their children from
 * local SQLite into the left list, shows the cached offers, and, when online, replaces the Ivent
 * table with the server's list and rebinds it. Picking an offer or a category writes an id to
 * Preferences and then navigates through the app's MainPage, where the next page reads that id.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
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
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Vallaza.Models;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ivent_page : ContentPage
    {
        /// <summary>
        /// Device.StartTimer repeats only while its callback returns true, so this readonly false
        /// makes Reset_tab_highlight a one-shot callback.
        /// </summary>
        readonly bool alive = false;
        SQLiteAsyncConnection _connection;

        /// <summary>
        /// Backing fields for the two command properties below; Menu_item_command fills them.
        /// </summary>
        ICommand xr;
        ICommand xs;

        [Obsolete]
        private MainPage RootPage 
        { 
            // The "as" cast yields null when the current main page is not a MainPage, and every
            // navigation on this page goes through this property.
            get { return Xamarin.Forms.Application.Current.MainPage as MainPage; } 
        }
        public Ivent_page()
        {
            // On iOS versions after 11, the home indicator is set to auto-hide.
            if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major > 11)
            {
                this.On<iOS>().SetPrefersHomeIndicatorAutoHidden(true);
            }
            InitializeComponent();

            // The panel starts 500 units off-screen to the left and fully transparent, so it stays
            // hidden until the home button slides it in. The move is not awaited, so the
            // constructor goes on while the 200 ms animation runs.
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;

            // This SQLite connection comes from the platform's ISQLiteConnector and serves both
            // the category queries and the cached-offer queries.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

            ////Меню
            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");

                // Restores the idle look of the menu button one second after a tap. The callback
                // returns alive, which is false, so this timer fires once.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);

                // Opacity and visibility are set before the slide to x = 0, so the panel is seen
                // while it moves in over 200 ms.
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);

            // The other three menu buttons each ask MainPage to navigate to their own menu item.
            var tapOrders = new TapGestureRecognizer();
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
        }
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }

        /// <summary>
        /// Pairs OnItemSelected_list and Click_categories_list with the bindable command
        /// properties. The setters raise PropertyChanged, which lets bindings in the category lists
        /// pick up the commands.
        /// </summary>
        private async Task Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories= new Command(Click_categories_list);
        }

        //Фиксит баг что фон залипает
        protected override async void OnDisappearing()
        {
            // Opacity drops to 0 first, so the panel vanishes at once while it slides back
            // off-screen.
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
        }
        protected override async void OnAppearing()
        {
            #region Нав.меню
            // The other three buttons get the idle look (0.8 opacity, 1a224d) and the offers
            // button gets the active look (1, 11183c).
            stckBascket.Opacity = 0.8;
            stckOrders.Opacity = 0.8;
            stckHome.Opacity = 0.8;

            stckHome.BackgroundColor = Color.FromHex("1a224d");
            stckOrders.BackgroundColor = Color.FromHex("1a224d");
            stckBascket.BackgroundColor = Color.FromHex("1a224d");

            stckIvents.Opacity = 1;
            stckIvents.BackgroundColor = Color.FromHex("11183c");
            #endregion
            //должен обновлятся список категорий
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");
            }
            Menu_item_command();
            base.OnAppearing();
            // The order matters: the categories and cached offers from SQLite appear first, then
            // the network refresh replaces the offers once it returns.
            await RefreshDataAsync_Categories_list();

            await AddListCategories();

            await RefreshDataAsync_Ivent();
        }

        async Task RefreshDataAsync_Categories_list()
        {
            try
            {
                // Each category's children are queried by parent_id. When at least one child comes
                // back, the whole child list is assigned to Children; a category with no children
                // keeps Children as it was loaded. For example, category Id 5 with two rows whose
                // parent_id is 5 ends up with those two rows.
                var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM " + "categories " + "").Result;
                for (int j = 0; j < main_categories.Count; j++)
                {
                    List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM " + "categories_children where parent_id=?", main_categories[j].Id).Result;
                    for (int jj = 0; jj < children_list.Count; jj++)
                    {
                        if (Convert.ToInt32(main_categories[j].Id) == Convert.ToInt32(children_list[jj].Parent_id))
                        {
                            main_categories[j].Children = children_list.ToList();
                        }
                    }
                }

                // Any exception in the queries is caught and ignored, which leaves the left list's
                // earlier ItemsSource in place.
                Categories_List_left.ItemsSource = main_categories;
            }
            catch (Exception ex) 
            { 
            }
        }

        /// <summary>
        /// Waits 100 ms and then opens called_view as a popup through the Rg.Plugins.Popup
        /// navigation extension.
        /// </summary>
        private async void Called(object sender, EventArgs args)
        {
            await Task.Delay(100);
            Navigation.PushPopupAsync(new Models.called_view());           
        }


        /// <summary>
        /// Shows the offers cached in the local Ivent table; if the query fails, the list stays as
        /// it was.
        /// </summary>
        private async Task AddListCategories() 
        {
            try
            {
                var rows = await _connection.QueryAsync<Ivent>("SELECT * FROM Ivent ");
                Categories_List2.ItemsSource = "";
                Categories_List2.ItemsSource = rows;               
            }
            catch
            { }
        }
        /// <summary>
        /// Runs only when a connection exists. A failed request or a failed parse falls into the
        /// empty catch, and the table and list are then left as they were.
        /// </summary>
        async Task RefreshDataAsync_Ivent()
        {
            int conn;
            if (!CrossConnectivity.Current.IsConnected)
            {
                conn = 0;
            }
            else
            {
                conn = 1;
            }

            if (conn == 1)
            {
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // The "avtorization" preference, or "1" when it is unset, is sent as key_m.
                    string check = Preferences.Get("avtorization", "1");

                    // The address is the "link_main" preference plus a fixed path. When that
                    // preference is empty, the string is relative, so new Uri throws
                    // UriFormatException, which the catch below absorbs.
                    Uri uri = new Uri(Preferences.Get("link_main", "")  +  "/application_v2/pages.php");
                    var client = new HttpClient();
                    var formContent = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                    new KeyValuePair<string, string>("endatas", "0"),
                    new KeyValuePair<string, string>("key_m", check),
                    new KeyValuePair<string, string>("object", "stock")
                    });

                    var response = await client.PostAsync(uri, formContent).ConfigureAwait(true);
                    HttpContent stream = response.Content;
                    var response_string = await stream.ReadAsStringAsync();
                    // A reply equal to this fixed marker string is treated as having no offers,
                    // and nothing is changed.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Any other reply is parsed as a JSON array of Ivent objects.
                        var received = JsonConvert.DeserializeObject<List<Ivent>>(response_string.ToString()).ToList();

                        var rows2 = new ObservableCollection<Ivent>(received);


                        // The number of offers received is saved in the "Count_Ivent" preference.
                        Xamarin.Essentials.Preferences.Set("Count_Ivent", rows2.Count.ToString());

                        // The table is wiped before the inserts, so a failure partway through
                        // leaves only the rows inserted so far.
                        await _connection.DeleteAllAsync<Ivent>();
                        for (int i = 0; i < rows2.Count; i++)
                        {
                            // Only Id, Name, Url and Image are copied into each stored row.
                            Ivent ivent = new Ivent()
                            {
                                Id = rows2[i].Id,
                                Name = rows2[i].Name,
                                Url = rows2[i].Url,
                                Image = rows2[i].Image
                            };
                            await _connection.InsertAsync(ivent);
                        }

                       
                        // The list is reread from the table, so it shows exactly what was stored.
                        var rows = await _connection.QueryAsync<Ivent>("SELECT * FROM Ivent ");
                        Categories_List2.ItemsSource = "";
                        Categories_List2.ItemsSource = rows;
                    }

                }
                catch (Exception ex)
                {
                }
            }
        }

        private void ImageWave_Finish(object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
        }

        private void ImageWave_DownloadStarted(object sender, FFImageLoading.Forms.CachedImageEvents.DownloadStartedEventArgs e)
        {
        }

        async void OnItemSelected(object sender, SelectionChangedEventArgs e)
        {
             // The first selected item is cast to Ivent; its Id is what the details page receives.
             Ivent ivent = (Ivent)e.CurrentSelection.FirstOrDefault();
             // The details page (Ivent_Prew) reads the chosen offer from the
             // "ivent_view" preference.
             Xamarin.Essentials.Preferences.Set("ivent_view", ivent.Id);
             await RootPage.NavigateFromMenu((int)MenuItemType.Ivent_Prew);
        }

        //Скрытие меню при проведении пальцем
        async void OnSwiped(Object Sender, EventArgs e)
        {
            // A swipe hides the category panel.
            Hide_category_panel();
        }

        public async void Hide_category_panel()
        {
            // The slide is awaited before opacity drops, so here the panel stays visible while it
            // moves out. IsVisible stays true.
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }

        public async void OnItemSelected_list(Object Sender)
        {
            // The tapped Label's Text carries the child category id; Convert.ToInt32 throws
            // FormatException when that text is not numeric. For example, text "12" becomes
            // children_id 12.
            var label = (Label)Sender;

            // The panel starts hiding without being awaited, so navigation begins while it slides
            // away.
            Hide_category_panel();
            int children_id = Convert.ToInt32(label.Text);
            // The product list reads the chosen category from the "children_id" preference.
            Xamarin.Essentials.Preferences.Set("children_id", children_id );
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }

        private async void Click_categories_list(Object Sender)
        {
            // Works like OnItemSelected_list but leaves the category panel as it is.
            var label = (Label)Sender;

            int children_id = Convert.ToInt32(label.Text);
            Xamarin.Essentials.Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }

        /// <summary>
        /// This command is invoked for Short press equivalent events i.e. tap for button, regular item tap in a listview etc.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get => xr;
            set
            {
                // An equal value returns early, so bindings get no PropertyChanged for it.
                if (Equals(xr, value)) return;
                xr = value;
                OnPropertyChanged(nameof(ShortPressCommandSelection));
            }
        }

        /// <summary>
        /// This command is invoked for Short press equivalent events i.e. tap for button, regular item tap in a listview etc.
        /// </summary>
        public ICommand ShortPressCommandSelectionCategories
        {
            get => xs;
            set
            {
                // An equal value returns early, as in the other command property.
                if (Equals(xs, value)) return;
                xs = value;
                OnPropertyChanged(nameof(ShortPressCommandSelectionCategories));
            }
        }
    }
}
