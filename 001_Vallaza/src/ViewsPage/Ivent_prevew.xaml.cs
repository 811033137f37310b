/*
 * Shows one Ivent row and a slide-in category panel. On appearing, the page reads the id stored
 * under "ivent_view" in Preferences and loads that row from the local SQLite store for its title
 * and image. When online, it also builds a two-level category tree for the FilterOverlay list.
 * Tapping a category label stores its text as "children_id" and asks the root MainPage to open the
 * product list. A bottom bar of four tappable stacks highlights the touched tab, resets them
 * through a one-shot timer, and either opens the panel or navigates elsewhere.
 */
using Vallaza.Models;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ivent_prevew : ContentPage
    {

        /// <summary>
        /// Looked up on every access. The navigation handlers need the application's main page to
        /// be a MainPage, because the as-cast gives null otherwise.
        /// </summary>
        [Obsolete]
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        /// <summary>
        /// Opened once in the constructor and used by AddListCategories.
        /// RefreshDataAsync_Categories_list opens its own local connection instead.
        /// </summary>
        private SQLiteAsyncConnection _connection;
        /// <summary>
        /// Set from Preferences on each OnAppearing, before the Ivent row is queried.
        /// </summary>
        public int parents_id_ivent;
        private ICommand aaa;
        public ICommand ShortPressCommandSelection
        {
            set
            {
                // Notifies bindings only when a different command instance arrives.
                // Menu_item_command supplies a new instance on each appearing, so the change is
                // raised each time.
                if (Equals(aaa, value)) return;

                aaa = value;
                OnPropertyChanged("ShortPressCommandSelection");
            }
            get => aaa;
        }
        private ICommand aab;
        /// <summary>
        /// Bound to Click_categories_list, which navigates without closing the panel.
        /// </summary>
        public ICommand ShortPressCommandSelectionCategories
        {
            set
            {
                if (Equals(aab, value)) return;

                aab = value;
                OnPropertyChanged("ShortPressCommandSelectionCategories");
            }
            get => aab;
        }
        public void Hide_category_panel()
        {
            // The slide is not awaited, so the opacity drops to 0 at once while the overlay moves
            // 500 units left over 250 ms. IsVisible stays true.
            FilterOverlay.TranslateTo(-500, FilterOverlay.Y, 250);
            FilterOverlay.Opacity = 0;
        
          
            
        }
        /// <summary>
        /// Never set to true here, so every timer that calls Reset_tab_highlight fires only once.
        /// </summary>
        bool alive = false;

        public Ivent_prevew()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {

                // Major greater than 11 means iOS 12 or later gets the auto-hidden home indicator.
                if (Xamarin.Essentials.DeviceInfo.Version.Major > 11)
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
            }
            
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();




            var tapHome = new TapGestureRecognizer();
            {
            
                // Highlights the tab, resets it after 1 second, then makes the overlay visible and
                // slides it back to x = 0 over 200 ms, undoing Hide_category_panel.
                tapHome.Tapped += async (sender, e) =>
                {
                    stckHome.Opacity = 1;
                    stckHome.BackgroundColor = Color.FromHex("11183c");
                    Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);

                    FilterOverlay.Opacity = 1;
                
                    FilterOverlay.IsVisible = true;
                    await FilterOverlay.TranslateTo(0, 0, 200);
                };
            }
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            {
                // The highlight resets after 0.3 seconds. The navigation task is not awaited, so
                // the handler returns immediately.
                tapOrders.Tapped += (sender, e) =>
                {
                    stckOrders.Opacity = 1;
                    stckOrders.BackgroundColor = Color.FromHex("11183c");
                    Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                    RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                };
            }
            stckOrders.GestureRecognizers.Add(tapOrders);

            var tapIvents = new TapGestureRecognizer();
            {
                tapIvents.Tapped += (sender, e) =>
                {
                    stckIvents.Opacity = 1;
                    stckIvents.BackgroundColor = Color.FromHex("11183c");
                    Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                    RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
                };
            }
            stckIvents.GestureRecognizers.Add(tapIvents);

      
          


            var tapBascket = new TapGestureRecognizer();
            {
                tapBascket.Tapped += (sender, e) =>
                {
                    stckBascket.Opacity = 1;
                    stckBascket.BackgroundColor = Color.FromHex("11183c");
                    Device.StartTimer(TimeSpan.FromSeconds(0.3), Reset_tab_highlight);
                    RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
                };
            }
            stckBascket.GestureRecognizers.Add(tapBascket);

     
    
           
          


      

        }
      
        /// <summary>
        /// Timer callback. Returning alive, which is false, runs the timer once. Every button is
        /// restored here, whichever button started the timer.
        /// </summary>
        bool Reset_tab_highlight()
        {

            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            stckOrders.Opacity = stckIvents.Opacity = stckBascket.Opacity = 0.8;
            stckOrders.BackgroundColor = stckIvents.BackgroundColor = stckBascket.BackgroundColor = Color.FromHex("1a224d");

            return alive;

        }
        /// <summary>
        /// Contains no await, so it completes synchronously and only wraps the two handlers in
        /// commands.
        /// </summary>
        async System.Threading.Tasks.Task Menu_item_command()
        {
            
            ShortPressCommandSelection = new Command(OnItemSelected_list);

            ShortPressCommandSelectionCategories = new Command(Click_categories_list);

           
        }

        protected async override void OnDisappearing()
        {
            // Closes the panel so it is hidden when the page appears again.
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);

        }
        protected async override void OnAppearing()
        {

       
            // The toast only informs the user. Loading continues, and the category refresh skips
            // itself when there is no connection.
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage(string.Format("Нет соединения с интернетом!"), Plugin.Toast.Abstractions.ToastLength.Short);
            }
            // Falls back to 0 when the key was never stored.
            parents_id_ivent = Preferences.Get("ivent_view", 0);
            AddListCategories();
            await RefreshDataAsync_Categories_list();
         

            // Commands are assigned after the category list has been filled.
            await Menu_item_command();
      

        }
       

        private void AddListCategories()
        {

            // Blocks on .Result until the query finishes. At least one row with this id must
            // exist, or the [0] index throws.
            var categories_list = _connection.QueryAsync<Ivent>("SELECT * FROM Ivent  where id=?", parents_id_ivent).Result;

            title.Text = categories_list[0].Name;
            // The source is the fixed base path followed by the stored Image file name.
            images.Source = "http://api.cafe-menu.example/files/stock/" + categories_list[0].Image;
        }
        async void called(object sender, EventArgs args)
        {
            // Waits 100 ms before pushing the popup. The push itself is not awaited.
            await System.Threading.Tasks.Task.Delay(100);
            Navigation.PushPopupAsync(new Models.called_view(), true);
        }
        
        async void OnSwiped(object Sender, EventArgs e)
        {

            Hide_category_panel();

        }

        async System.Threading.Tasks.Task RefreshDataAsync_Categories_list()
        {
            int connected = 0;

            // The result is recorded as 1 when connected and 0 otherwise. Nothing loads at 0, and
            // the list keeps its previous ItemsSource.
            if (!CrossConnectivity.Current.IsConnected)
            {
              
                connected = 0;

            }
            else
            {
              
                connected = 1;

            }

            if (connected==1)
            {

                SQLiteAsyncConnection _connection;
                _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                   

                    for (int i = 0; i < main_categories.Count; i++)
                    {

                        // The query already filters by parent_id, so the check below matches for
                        // every returned child. Children is reassigned to the same full list once
                        // per child. For example, a category with children A and B gets [A, B]
                        // twice. A category with no children is never assigned.
                        var children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[i].Id).Result;
                        for (int j = 0; j < children_list.Count; j++)
                        {
                            if (Convert.ToInt32(main_categories[i].Id)==Convert.ToInt32(children_list[j].Parent_id))
                            {
                                main_categories[i].Children = children_list.ToList<Categories_children>();
                            }
                        }
                      
                    }

                    // Reached only if every query succeeds. Any exception is swallowed and leaves
                    // the list unchanged.
                    Categories_List_left.ItemsSource = main_categories;

                }
                catch (Exception)
                {
                }
            }
           
        }
        public async void OnItemSelected_list(object Sender)
        {


            // The command parameter must be the tapped Label, whose Text holds the category id.
            var order_pick_from_list = (Xamarin.Forms.Label)Sender;

            Hide_category_panel();

     

            // Non-numeric text throws FormatException here. Null text converts to 0.
            int parent_id_categories = Convert.ToInt32(order_pick_from_list.Text);

          
            // The id is stored before navigation, so it is already in place when the product list opens.
            Preferences.Set("children_id", parent_id_categories);

            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);

        }

        async void Click_categories_list(object Sender)
        {


            // Same flow as OnItemSelected_list, except the panel stays open during navigation.
            var order_pick_from_list = (Xamarin.Forms.Label)Sender;

            int parent_id_categories = Convert.ToInt32(order_pick_from_list.Text);


            Preferences.Set("children_id", parent_id_categories);

            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);

        }
      
    }
}
