/*
 * Shows a category menu: it pulls the category tree from the server, mirrors it into the local
 * SQLite tables, then fills a left-hand list with top-level categories and their children and a
 * second list with the children of the parent id stored in the "Menu_children" preference. Picking
 * a category writes its id to the "children_id" preference and asks MainPage to open the product
 * list, so that preference is how the chosen id reaches the next page. Bottom tab taps briefly
 * highlight the tab, reset it on a timer, and either slide the category overlay back in or
 * navigate through MainPage. OnAppearing runs the server sync before the local children query, so
 * that query reads rows the sync has just written.
 */
using Vallaza.Models;
using static Vallaza.App;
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
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    /// <summary>
    /// Главный экран с меню приложения
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu_children : ContentPage
    {
        /// <summary>
        /// Obtained once in the constructor and used by RefreshDataAsync_Categories; the sync
        /// method opens its own local connection with the same name, which hides this field inside
        /// that method.
        /// </summary>
        private readonly SQLiteAsyncConnection _connection;
        /// <summary>
        /// Setting a new instance raises OnPropertyChanged so bindings pick it up; assigning the
        /// same instance again returns early and raises nothing.
        /// </summary>
        public ICommand ShortPressCommandSelection { get => _shortPressCommandSelection; set
            {
                if (object.Equals(_shortPressCommandSelection, value)) return;
                 _shortPressCommandSelection = value;
                 OnPropertyChanged();
            }
        }
        private ICommand _shortPressCommandSelection;
        public ICommand ShortPressCommandSelectionCategories
        {
            get => _shortPressCommandSelectionCategories; set
            {
                if (object.Equals(_shortPressCommandSelectionCategories, value)) return;
                _shortPressCommandSelectionCategories = value;
                OnPropertyChanged();
            }
        }
        private ICommand _shortPressCommandSelectionCategories;

        /// <summary>
        /// Parent id whose children fill Categories_List2. It is read from the "Menu_children"
        /// preference on every appearing and is 0 when that preference is unset.
        /// </summary>
        public int parents_id_chil;

        /// <summary>
        /// Ссылка на страницу used for root navigation events
        /// </summary>
        [Obsolete]
        MainPage RootPage
        {
            get
            {
                // Callers need the app's main page to be a MainPage; otherwise this returns null
                // and their NavigateFromMenu calls throw NullReferenceException.
                return Xamarin.Forms.Application.Current.MainPage as MainPage;
            }
        }
        public void Hide_category_panel()
        {
            // Hides the panel by sliding it off the screen to the left and setting its opacity to
            // zero. The home tap slides it back to 0 and sets opacity 1.
            FilterOverlay.TranslateTo(-500, FilterOverlay.Y, 250);
            // TranslateTo is not awaited, so opacity drops to zero at once and the panel
            // disappears before the 250 ms slide ends.
            FilterOverlay.Opacity = 0;
        }
        public Menu_children()
        {
            // Hides the home indicator only on iOS with a major version above 11, for example 12
            // and later.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major > 11)
            {
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }

            InitializeComponent();

            _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();

            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += (s, e) => {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Xamarin.Forms.Color.FromHex("11183c");
                // The home highlight is held for 0.5 s and the other tabs for 0.3 s; then
                // Reset_tab_highlight restores all four tabs.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), Reset_tab_highlight);
                // IsVisible is set again before the slide back to x 0, so the overlay shows even
                // if it was made invisible elsewhere.
                FilterOverlay.IsVisible = true;
                FilterOverlay.Opacity = 1;
                FilterOverlay.TranslateTo(0, FilterOverlay.Y, 250);
            };
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (s, e) => {
                stckOrders.Opacity = 1;
                stckOrders.BackgroundColor = Xamarin.Forms.Color.FromHex("11183c");
                Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                // Navigation starts at once; the highlight reset still fires later from the timer,
                // whatever page is then shown.
                RootPage.NavigateFromMenu ((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);

            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (s, e) => {
                stckIvents.Opacity = 1;
                stckIvents.BackgroundColor = Xamarin.Forms.Color.FromHex("11183c");
                Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);

            };
            stckIvents.GestureRecognizers.Add(tapIvents);

            var tapBascket = new TapGestureRecognizer();
            tapBascket.Tapped += (s, e) => {
                stckBascket.Opacity = 1;
                stckBascket.BackgroundColor = Xamarin.Forms.Color.FromHex("11183c");
                Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
              
            };
            stckBascket.GestureRecognizers.Add(tapBascket);
        }
        /// <summary>
        /// Its value is the return value of Reset_tab_highlight, which tells Device.StartTimer
        /// whether to fire again; nothing in this class assigns it.
        /// </summary>
        private bool alive = false;
        /// <summary>
        /// The idle look is opacity 0.8 with colour 1a224d; a tapped tab gets opacity 1 with 11183c
        /// until this runs.
        /// </summary>
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Xamarin.Forms.Color.FromHex("1a224d");
            stckOrders.Opacity = stckIvents.Opacity = stckBascket.Opacity = 0.8;
            stckOrders.BackgroundColor = stckIvents.BackgroundColor = stckBascket.BackgroundColor = Xamarin.Forms.Color.FromHex("1a224d");
            // alive is false, so the timer runs once. Every tab is reset here, whichever tab
            // started the timer.
            return alive;
        }
       /// <summary>
       /// Awaits nothing, so it finishes synchronously. Each call builds new Command objects, so
       /// every appearing raises a property change for both commands.
       /// </summary>
       private async Task Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }
        protected override bool OnBackButtonPressed()
        {
            RootPage.NavigateFromMenu((int)MenuItemType.Home);
            // Returning true consumes the back press, so the page is not popped and MainPage
            // switches to the home page instead.
            return true;
        }
        /// <summary>
        /// Hides the overlay whenever the page goes away, so it is hidden when the page comes back
        /// until the home tab slides it in. It slides to y 0, not to the current Y.
        /// </summary>
        protected override async void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
        }
        /// <summary>
        /// The toast only warns; the refresh methods still run. Offline, the server sync does
        /// nothing, so the left list is not rebound, while the children list is still filled from
        /// local tables.
        /// </summary>
        protected override async void OnAppearing()
        {
            //Нет соединения с интернетом

            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");
            }
            // Read before the refreshes so RefreshDataAsync_Categories queries for the current
            // parent id.
            parents_id_chil  = Preferences.Get("Menu_children", 0);
            await RefreshDataAsync_Categories_list();
            await Menu_item_command();
            await RefreshDataAsync_Categories();
      
            base.OnAppearing();
            

        }
  
        /// <summary>
        /// Waits 100 ms, then opens the called_view popup; the push itself is not awaited.
        /// </summary>
        private async  void Called(object sender, EventArgs args)
        {
            await Task.Delay(100);
            Navigation.PushPopupAsync(new called_view());
        }
        private async Task RefreshDataAsync_Categories()
        {
       
            try
            {
                        // Waits synchronously for the query and returns rows whose parent_id
                        // equals parents_id_chil, for example rows with parent_id 0 when the
                        // preference is unset. Any exception is caught and the list keeps its
                        // previous ItemsSource.
                        List<Categories_children> children_categories = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children  where parent_id=?", parents_id_chil).Result;
                        Categories_List2.ItemsSource = children_categories;
            }
                        catch (Exception)
                        {
                        }
               
            }
        
        /// <summary>
        /// Used for list selections; the selected item is cast to Categories_children. Items with
        /// Id 0 cause no navigation.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selected = (Categories_children)e.SelectedItem;

            if (selected.Id != 0)
            {
                Preferences.Set("children_id", selected.Id);

               
                await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
            }
        }

        private async void OnSwiped(Object Sender, EventArgs e)
        {
            Hide_category_panel();
        }
        /// <summary>
        /// Posts a form to the server, stores the returned categories and their children in SQLite,
        /// then rebuilds the left list from those tables. Any exception during request, parse or
        /// storage is caught, so the method ends silently and the left list keeps its previous
        /// ItemsSource.
        /// </summary>
        private async Task RefreshDataAsync_Categories_list()
        {
            bool connect;
            //Есть ли соединение с интернетом?
            if (!CrossConnectivity.Current.IsConnected)
            {
                connect = false;
            }
            else
            {
                connect = true;
            }

            //Ждем ответа от сервера
            if (connect == true)
            {
                //Подключение к Sqlie
                var _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();

                try
                {
                        
                // The "avtorization" preference is sent as key_m, with "1" when it is unset. The
                // base address comes from the "link_main" preference.
                string Timer_Data = Preferences.Get("avtorization", "1");
                Uri uri = new Uri(Preferences.Get("link_main", "") + "/application_v2/categories.php");
                        
                        HttpClient client = new HttpClient();
                        // Posted as form-urlencoded fields with the values exactly as written
                        // here.
                        HttpContent content = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                            new KeyValuePair<string, string>("endatas", "6"),
                            new KeyValuePair<string, string>("key_m", Timer_Data),
                            new KeyValuePair<string, string>("object", "stock"),
                        });
                        HttpResponseMessage response = await client.PostAsync(uri, content).ConfigureAwait(true);
                        var categories_json = await response.Content.ReadAsStringAsync();
                        // A response equal to this fixed string skips all storage and leaves the
                        // left list unchanged.
                        if (categories_json.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                        {
                            
                            List<Categories> categories_list = JsonConvert.DeserializeObject<List<Categories>>(categories_json.ToString()).ToList<Categories>();
                            ObservableCollection<Categories> received = new ObservableCollection<Categories>(categories_list);
                            // Once Count_Categories exists, the tables are rebuilt only when the
                            // local Categories row count differs from the received count. For
                            // example, 12 rows stored and 12 received means no rewrite, even if
                            // names changed. The stored preference value itself is never read
                            // here.
                            if (Preferences.ContainsKey("Count_Categories"))
                            {

                                if ((await _connection.QueryAsync<Categories>("SELECT * FROM Categories")).Count != received.Count)
                                {
                                    Preferences.Set("Count_Categories", received.Count.ToString());
                                    // Both tables are cleared first so children of removed
                                    // categories do not remain after the reinsert.
                                    await _connection.DeleteAllAsync<Categories>();
                                    await _connection.DeleteAllAsync<Categories_children>();
                                    for (int i = 0; i < received.Count; i++)
                                    {
                                        var ans_item =
                                            new Categories { Id = received[i].Id,
                                                Parent_id = received[i].Parent_id,
                                                Name = received[i].Name,
                                                Url = received[i].Url,
                                                Image = received[i].Image,
                                            };

                                        // A null or empty Children list inserts no child rows.
                                        // Children are inserted before their parent row.
                                        if (received[i].Children != null)
                                        {
                                            ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                            if (received_children.Count > 0)
                                            {
                                                for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                                {
                                                    Categories_children chil = received_children[i_chil];
                                                    await _connection.InsertAsync(chil);
                                                }
                                            }
                                        }

                                        await _connection.InsertAsync(ans_item);

                                    }
                                }
                            }
                            else
                            {
                                // First run, with no count stored: rows are inserted without
                                // clearing the tables, so any rows already there stay.
                                Preferences.Set("Count_Categories", received.Count.ToString());
                                for (int i = 0; i < received.Count; i++)
                                {
                                    var ans_item =
                                        new Categories { Id = received[i].Id,
                                            Parent_id = received[i].Parent_id,
                                            Name = received[i].Name,
                                            Url = received[i].Url,
                                            Image = received[i].Image,
                                        };

                                    if (received[i].Children != null)
                                    {
                                        ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                        if (received_children.Count > 0)
                                        {
                                            for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                            {
                                                Categories_children chil = received_children[i_chil];
                                                await _connection.InsertAsync(chil);
                                            }
                                        }
                                    }

                                    await _connection.InsertAsync(ans_item);

                                }
                            }

                        List<Categories> main_categories;
                        // Reads back from SQLite rather than using the received list, so the
                        // display reflects the local tables whether or not they were rewritten.
                        main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                        for (int i = 0; i < main_categories.Count; i++)
                        {
                            List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id).Result;
                            for (int i2 = 0; i2 < children_list.Count; i2++)
                            {
                                // The query already filtered on this parent id, so the check
                                // always matches and the same list is assigned once per child.
                                // Categories with no child rows keep the Children value read from
                                // the table.
                                if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[i2].Parent_id))
                                {
                                    main_categories[i].Children = children_list.ToList<Categories_children>();

                                }
                                //Если id совподают, то выводим данные

                            }
                        }

                          // Bound only after a successful online sync whose response is not the
                          // fixed string.
                          Categories_List_left.ItemsSource = main_categories;
                            
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The command parameter is a Label whose Text holds the category id; Convert.ToInt32
        /// throws FormatException when that text is not a number.
        /// </summary>
        public async void OnItemSelected_list(Object Sender)
        {
            Label label = (Label)Sender;
            Hide_category_panel();
            int parentid = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", parentid);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);

        }
        /// <summary>
        /// Unlike OnItemSelected_list, this does not hide the category panel before navigating.
        /// </summary>
        private async void Click_categories_list(Object Sender)
        {
            //читаем id элемента
            int parentid = Convert.ToInt32(((Label)Sender).Text);
            // Same hand-off as the other handlers: the id goes through the children_id preference,
            // then the product list opens.
            Preferences.Set("children_id", parentid);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
    }
  
}
