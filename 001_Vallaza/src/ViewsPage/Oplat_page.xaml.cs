/*
 * Shows the payment types and a slide-in category filter, and wires up a bottom menu. On
 * appearing, the page checks connectivity, sets the selection command, builds a two-level category
 * tree from local SQLite into Categories_List_left, and fills Payment_list. The list comes from
 * the local type_payment table when the Count_Type_payment preference exists; otherwise it is
 * downloaded from payment.php, stored and then shown. A Home tap slides FilterOverlay in, and a
 * swipe or a child-category choice slides it out. Choosing a child category stores its id and
 * navigates to the product list.
 */
using static Vallaza.App;
using Plugin.Connectivity;
using Plugin.Toast;
using Refractored.XamForms.PullToRefresh;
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
using Vallaza.Models;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Oplat_page : ContentPage
    {
        /// <summary>
        /// Taken once in the constructor and used by AddListPayment; the refresh methods fetch
        /// their own local connection.
        /// </summary>
        private readonly SQLiteAsyncConnection _connection;
        private ICommand _shortPressCommandSelection;
        private ICommand _shortPressCommandSelectionCategories;
        [Obsolete]
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public Oplat_page()
        {
            // Only iOS with a major version of 12 or later asks for the home indicator to
            // auto-hide.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major > 11)
            {
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }
            // Must run before FilterOverlay and the stck layouts are used, since they are named
            // elements created from the XAML.
            InitializeComponent();
            //start
            FilterOverlay.TranslateTo(-500, 0, 200);
            // The overlay starts 500 units off to the left and transparent; the slide is not
            // awaited, so the opacity applies at once.
            FilterOverlay.Opacity = 0;
            _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
            //меню
            var tapHome = new TapGestureRecognizer();
            // Highlights the tapped stack, schedules the one-second reset, then makes the overlay
            // visible and slides it to x=0 over 200 ms.
            tapHome.Tapped += async (s, e) => {
                (s as StackLayout).Opacity = 1;
                (s as StackLayout).BackgroundColor = Color.FromHex("11183c");
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);
            var tapOrders = new TapGestureRecognizer();
            // Each of the other tabs passes its MenuItemType value as an int to NavigateFromMenu.
            tapOrders.Tapped += (s, e) => {
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);
            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (s, e) => {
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
        bool alive = false;
        /// <summary>
        /// Timer callback that restores the Home button's idle look one second after a tap. It
        /// returns alive, which is false, so the timer runs once.
        /// </summary>
        bool Reset_tab_highlight()
        {
            // These are the idle values, in contrast to the opacity of 1 and the color 11183c set
            // by the Home tap.
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }
        //####################################################
        async void Called(System.Object sender, System.EventArgs args)
        {
            // Waits 100 ms, then pushes the called_view popup with animation.
            await Task.Delay(100);
            Navigation.PushPopupAsync(new Vallaza.Models.called_view(), true);
        }
        //####################################################
        //метод добавление в список с БД
        void AddListPayment()
        {
            // Reads every row of the local type_payment table, blocking on Result, and binds the
            // rows directly.
            List<Type_payment> payments = _connection.QueryAsync<Type_payment>("SELECT * FROM type_payment ").Result;
            Payment_list.ItemsSource = payments;
        }
        //####################################################

        public ICommand ShortPressCommandSelection
        {
            get { return _shortPressCommandSelection; }
            set
            {
                // Assigning the same instance returns early, so no PropertyChanged is raised.
                if (Object.Equals(_shortPressCommandSelection, value)) return;
                _shortPressCommandSelection = value;
                OnPropertyChanged("ShortPressCommandSelection");
            }
        }
        public ICommand ShortPressCommandSelectionCategories
        {
            get { return _shortPressCommandSelectionCategories; }
            set
            {
                if (Object.Equals(_shortPressCommandSelectionCategories, value)) return;
                _shortPressCommandSelectionCategories = value;
                OnPropertyChanged("ShortPressCommandSelectionCategories");
            }
        }
        //////####################################
        async Task Menu_item_command()
        {
            // Creates a new Command on each appearance; its parameter reaches OnItemSelected_list
            // as Sender.
            ShortPressCommandSelection = new Command(OnItemSelected_list);
        }
        #region базовые методы
        protected async override void OnDisappearing()
        {
            //скрыть фильтр!
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
            // An empty string as ItemsSource leaves the list with zero items until the next
            // appearance reloads it.
            Payment_list.ItemsSource = "";
        }
        protected async override void OnAppearing()
        {
            // Being offline only shows a toast; the rest of the method still runs.
            if (!CrossConnectivity.Current.IsConnected)
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");
            
            // Sets the command before the lists load, so taps on child items reach
            // OnItemSelected_list.
            Menu_item_command();
            //категории
            RefreshDataAsync_Categories_list();
            //колличество
            if (Preferences.ContainsKey("Count_Type_payment"))
            {
                //загружаем
                AddListPayment();
                // With cached data, the local rows are shown first and
                // InternetConnectGetPost.RefreshDataAsyncPayment is then started.
                Models.InternetConnectGetPost.RefreshDataAsyncPayment();
            }
            else
            {
                // The preference is missing, so the list is first fetched from the server.
                RefreshDataAsync_Payment();
            }
        }
        //swiped
        private async void OnSwiped(object Sender, System.EventArgs e)
        {
            // A swipe on the overlay hides it without waiting for the animation.
            Hide_category_panel();
        }
        //скрыть фильтр
        public async Task Hide_category_panel()
        {
            // The reverse of the Home tap: it slides out first, then goes transparent.
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        //метод получения списка
        private async Task RefreshDataAsync_Categories_list()
        {
            int IsrStatus;
            if (!CrossConnectivity.Current.IsConnected)
                IsrStatus = 0;
            else
                IsrStatus = 1;
            // Offline skips the whole build, even though it reads only local tables.
            if (IsrStatus == 1)
            {
                var _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
                try
                {
                    List<Categories> main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                    for (int i = 0; i < main_categories.Count; i++)
                    {
                        // Loads the children of each parent by parent_id, for example every
                        // categories_children row with parent_id 5 for the parent with Id 5.
                        List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id).Result;
                        for (int t = 0; t < children_list.Count; t++)
                        {
                            // The query already filters by parent_id, so any child row matches and
                            // Children becomes a copy of the whole child list; a parent with no
                            // children keeps its previous Children value.
                            if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[t].Parent_id))
                                main_categories[i].Children = children_list.ToList();
                        }
                    }
                    // Any exception in the loop is caught below and leaves the category list
                    // unchanged.
                    Categories_List_left.ItemsSource = main_categories;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
        async Task RefreshDataAsync_Payment()
        {
            int IsrStatus;
            if (!CrossConnectivity.Current.IsConnected)
                IsrStatus = 0;
            else
                IsrStatus = 1;
            if (IsrStatus == 1)
            {
                SQLiteAsyncConnection _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
                try
                {
                    // avtorization falls back to "1"; if link_main is not stored, the path alone
                    // is not an absolute URI, so the Uri constructor throws and the catch ends the
                    // refresh.
                    string avtorization = Preferences.Get("avtorization", "1");
                    Uri uri = new Uri(Preferences.Get("link_main", "") + "/application_v2/payment.php");
                    //запрос
                    //создаем запрос
                    HttpClient client = new HttpClient();
                    FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                        new KeyValuePair<string, string>("endatas", "0"),
                        new KeyValuePair<string, string>("key_m", avtorization),
                        new KeyValuePair<string, string>("object", "pages"),
                    });
                    // ConfigureAwait(true) resumes on the captured context, so Payment_list can be
                    // set after the awaits.
                    HttpResponseMessage response = await client.PostAsync(uri, content).ConfigureAwait(true);
                    string jsonObj_back = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                    //обработка данных
                    if (jsonObj_back.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // The body must be a JSON array of Type_payment; a parse failure lands in
                        // the catch.
                        List<Type_payment> received_list = new List<Type_payment>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<Type_payment>>(jsonObj_back.ToString()));
                        ObservableCollection<Type_payment> received = new ObservableCollection<Type_payment>(received_list);
                        // The stored count is the number of rows received, for example "3" for
                        // three items; on later runs the table is emptied first so old rows do not
                        // remain.
                        if (Preferences.ContainsKey("Count_Type_payment")) //если есть параметр
                        {
                            Preferences.Set("Count_Type_payment", received.Count.ToString());
                            //сначало полностью очищаем коллекцию!
                            await _connection.DeleteAllAsync<Type_payment>();
                            // The true argument runs the insert in a transaction.
                            await _connection.InsertAllAsync(received, true);
                        }
                        else
                        {
                            //мы не заходили до этого сюда!
                            Preferences.Set("Count_Type_payment", received.Count.ToString());
                            await _connection.InsertAllAsync(received, true);
                        }
                        //загружаем
                        List<Type_payment> payments = _connection.QueryAsync<Type_payment>("SELECT * FROM type_payment ").Result;
                        Payment_list.ItemsSource = payments;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        //метод клика по вспылвающему списку
        public async void OnItemSelected_list(object Sender)
        {
            // The command parameter is expected to be a Label whose Text holds the child category
            // id, for example "42" becomes 42.
            Label frame = Sender as Label;
            int children_id = Convert.ToInt32(frame.Text);
            // The hide animation is not awaited, so navigation starts while the overlay slides
            // away.
            Hide_category_panel();
            // The selected child id goes into Preferences, where the product list reads it.
            Preferences.Set("children_id", children_id);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
    }
}
