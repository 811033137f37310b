/*
 * Shows the shopping basket screen of a Xamarin.Forms app. It reads basket rows from a local
 * SQLite database, joined with the product, variant and image tables, and binds them to the
 * basket_list layout. OnAppearing resets the tab highlights, decides whether an extra cash column
 * is added to the basket queries, sets the category commands, then fills the basket and the side
 * category list. Add_var_korz and Dell_var_korz change one variant's count in the basket table,
 * re-query the whole basket to recompute the quantity and price totals, and switch between the
 * empty-basket controls and the order button. The bottom tabs navigate through MainPage, except
 * the home tab, which slides in a category overlay.
 */
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vallaza.Models;
using ISQLiteConnector = Vallaza.App.ISQLiteConnector;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Basket_view : ContentPage
    {
        /// <summary>
        /// Shared by every basket query on this page. It is set in the constructor, and if
        /// obtaining it throws, the constructor's catch leaves it null.
        /// </summary>
        private readonly SQLiteAsyncConnection _connection;

        //Присваиваем команду которая запускает какой-то метод
        private ICommand _shortPressCommandSelection;
        /// <summary>
        /// Bound from XAML. The setter ignores assigning the same instance and otherwise raises
        /// PropertyChanged so bindings pick up the new command.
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

        private ICommand _shortPressCommandSelectionCategories;
        /// <summary>
        /// Same pattern as ShortPressCommandSelection. OnAppearing points it at
        /// Click_categories_list.
        /// </summary>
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
        /// SQL fragment spliced into the select list of every basket query. It stays empty unless
        /// an account row exists, in which case it adds a computed "cash" column.
        /// </summary>
        private string cash_price = "";
        readonly bool alive = false;//Задаем начальный параметр для обсервера профис,если false он выключается

        /// <summary>
        /// The "as" cast yields null when the current main page is not a MainPage, and every
        /// navigation call on this page goes through it.
        /// </summary>
        [Obsolete]
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        //Вызов фон модуля фильтра
        public async void Hide_category_panel()
        {
            // Slides the overlay 500 units to the left over 200 ms and only makes it transparent
            // after the animation completes; IsVisible is left as it was.
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }

        public Basket_view()
        {
            // Asks iOS to auto-hide the home indicator, only on iOS with a major version above 11.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major > 11)//Скрытие системной панели iphone X
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            InitializeComponent();
            //Устанавливаем не активное состояние фильтра при вызове профиля
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
            try
            {
                _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
                var tapHome = new TapGestureRecognizer();
                // The home tab does not navigate. It highlights itself, schedules the highlight
                // reset, then makes the overlay visible and slides it in.
                tapHome.Tapped += async (sender, e) =>
                {
                    stckHome.Opacity = 1;
                    stckHome.BackgroundColor = Color.FromHex("#11183c");
                    // Reset_tab_highlight returns alive, which is false, so this timer fires once.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () => Reset_tab_highlight());
                    //Тэг мейн
                    FilterOverlay.Opacity = 1;
                    FilterOverlay.IsVisible = true;
                    //Вызов из главной страницы для открытия фильтра
                    await FilterOverlay.TranslateTo(0, 0, 200);

                };
                stckHome.GestureRecognizers.Add(tapHome);

                var tapOrders = new TapGestureRecognizer();
                tapOrders.Tapped += (sender, e) =>
                {
                    // Each remaining tab passes its MenuItemType value to
                    // MainPage.NavigateFromMenu.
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
                    // The basket tab also navigates through MainPage, to the basket menu entry.
                    RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
                };
                stckBascket.GestureRecognizers.Add(tapBascket);
             
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Restores the home tab to the inactive look (opacity 0.8, #1a224d) that OnAppearing also
        /// gives to the inactive tabs.
        /// </summary>
        bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("#1a224d");
            return alive;
        }
        //Меню списка
        [Obsolete]
        private async Task Menu_item_command()
        {
            //Присваиваем метод системы списка
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            //Присваиваем метод системы списка для категорий
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }
        /// <summary>
        /// Hides the overlay and clears the list. An empty string is a character sequence with no
        /// items, so the layout ends up empty.
        /// </summary>
        protected override async void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
            //Очищение списка товаров
            BindableLayout.SetItemsSource(basket_list, "");
        }
        public void Versions()
        {
            // Compares the platform-specific Version_code resource with app_version_code from
            // preferences, which defaults to "0". For example, local 12 and stored 13 raises the
            // alert, while a missing preference gives 0 and no alert. Convert.ToInt32 throws on
            // non-numeric text.
            if (Convert.ToInt32((string)(OnPlatform<string>)Application.Current.Resources["Version_code"]) < Convert.ToInt32(Preferences.Get("app_version_code", "0")))
            {
                DisplayAlert("Важно!", "Версия приложения устарела!Обновите приложение!", "Ок");
            }
        }
        /// <summary>
        /// Order matters: the list is cleared and the tabs restyled, cash_price is decided before
        /// any basket query uses it, and the commands are set before the lists that bind to them
        /// are filled.
        /// </summary>
        protected override async void OnAppearing()
        {
            Versions();
            //Очищение списка товаров
            BindableLayout.SetItemsSource(basket_list, "");
            stckIvents.Opacity = 0.8;
            stckOrders.Opacity = 0.8;
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("#1a224d");
            stckOrders.BackgroundColor = Color.FromHex("#1a224d");
            stckIvents.BackgroundColor = Color.FromHex("#1a224d");
            //Тэг корзину
            stckBascket.Opacity = 1;
            stckBascket.BackgroundColor = Color.FromHex("#11183c");
            // This first connectivity check can be overridden, because RefreshDataAsync_Categories
            // sets sendOrders visibility again.
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!", Plugin.Toast.Abstractions.ToastLength.Short);
                //Делаем недоступным кнопку отправки заявки
                sendOrders.IsVisible = false;
            }
            // Blocks on the query result, so the page waits here for SQLite.
            var Account_list = _connection.QueryAsync<Account>("select * from account").Result;
            if (Account_list.Count > 0)
            {
                // Takes the first price of the product's variants in ascending order (the lowest),
                // divides it by 100 and multiplies by product.cash, then keeps the text before the
                // '.' to drop the fraction. For example, price 2000 and cash 5 give 100.0, shown
                // as "100".
                cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
            }
            else
            {
                cash_price = "";
            }
            // Sets both commands before RefreshDataAsync_Categories_list assigns the category
            // items.
            await Menu_item_command();
            RefreshDataAsync_Categories();
            await RefreshDataAsync_Categories_list();

        }

        /// <summary>
        /// Loads the basket rather than categories. It binds every basket row, computes the item
        /// and price totals, and picks which of Col_tovar, not_tovar, not_tovar_button and
        /// sendOrders are visible.
        /// </summary>
        private void RefreshDataAsync_Categories()
        {
            int Sum = 0;
            int Sum_count = 0;
            try
            {
                // Joins basket to product on id_product and to variants on basket.variants. stock
                // is the variant's stock minus the quantity already in the basket, meaning how
                // many more can be added.
                var DbBasket = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count ,variants.stock-basket.count as stock,basket.date_add,basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price,product.body"+ cash_price + " from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants").Result;
                for (int i = 0; i < DbBasket.Count; i++)
                {
                    //Producing a sum of quantity
                    Sum = Sum + DbBasket[i].Count;
                    // Both totals are ints summed over all rows. For example, rows (price 150,
                    // count 2) and (price 300, count 1) give Sum 3 and Sum_count 600.
                    Sum_count = Sum_count + (DbBasket[i].Price * DbBasket[i].Count);
                    // Only the first image of each product is attached, as Images_one. Products
                    // without images keep the default value.
                    var DbImages = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", DbBasket[i].Id_product).Result;
                    if (DbImages.Count > 0)
                    {
                        DbBasket[i].Images_one = DbImages[0];
                    }
                }
                // These values assume a non-empty basket, and the else branch below overrides them
                // when Sum is 0.
                Col_tovar.Text = "В корзине " + Sum + " товаров на сумму " + Sum_count + " руб.";
                Col_tovar.IsVisible = true;
                not_tovar_button.IsVisible = false;
                not_tovar.IsVisible = false;
                sendOrders.IsVisible = true;

                if (Sum > 0)
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!", Plugin.Toast.Abstractions.ToastLength.Short);
                        //Делаем недоступным кнопку отправки заявки
                        sendOrders.IsVisible = false;
                    }
                    else
                    {
                        sendOrders.IsVisible = true;
                    }
                }
                else
                {
                    
                    Col_tovar.Text = "В корзине пока нет товаров";
                    Col_tovar.IsVisible = false;
                    //Расположтить по центру экана для отображения
                    not_tovar.IsVisible = true;
                    //Добавляем кнопку переход в категории
                    not_tovar_button.IsVisible = true;
                    //Делаем недоступным кнопку отправки заявки
                    sendOrders.IsVisible = false;
                }
                // The list is bound even when it is empty, so the layout shows no rows in that
                // case.
                BindableLayout.SetItemsSource(basket_list, DbBasket);

                basket_list.IsVisible = true;


            }
            catch (Exception)
            {

                //Очищение списка товаров
                BindableLayout.SetItemsSource(basket_list, "");
                //Определяем как пустая корзина
                Col_tovar.Text = "В корзине пока нет товаров";
                //Label о том сколько товаров в корзине сделать не видимым
                Col_tovar.IsVisible = false;
                //Расположтить по центру экана для отображения
                not_tovar.IsVisible = true;
                // Any failure while loading falls back to the empty-basket state and also resets
                // the order button's caption.
                sendOrders.Text = "ОФОРМИТЬ ЗАКАЗ";
                //Добавляем кнопку переход в категории
                not_tovar_button.IsVisible = true;
                //Делаем недоступным кнопку отправки заявки
                sendOrders.IsVisible = false;

            }
        }

        /// <summary>
        /// Increments the count of every basket row whose variants column equals ID. The caller
        /// blocks on the returned task.
        /// </summary>
        Task addkorz_count(string ID)
        {
            return _connection.QueryAsync<Basket>("update  basket  set count=count+1  where variants=?", ID);
        }

        //Метод добавления одной ячейки
        void Add_var_korz(System.Object Sender, EventArgs args)
        {
            //производим обнуление суммы
            int Sum = 0;
            int Sum_count = 0;

            // The button's CommandParameter holds the variant id, and the quantity label is found
            // by name inside the button's parent StackLayout.
            Button button = (Button)Sender;
            //Получаем ID ячейки
            String Args = button.CommandParameter.ToString();
            //Получаем label для изменения количества
            var Column = (((button.Parent) as StackLayout)).FindByName<Label>("count_binding");
            //изменение в корзине
            Column.Text = (Convert.ToInt32(Column.Text) + 1).ToString();
            addkorz_count(Args).Wait();
            var DbBasket = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,variants.stock-basket.count as stock,basket.date_add,basket.comment,basket.variants"+ cash_price + ",product.meta_title,product.meta_description,variants.price from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants").Result;
            //Получаем количество и сумму чего либо в корзине
            for (int i = 0; i < DbBasket.Count; i++)
            {
                // stock is the variant's stock minus the basket count, so 0 means the whole stock
                // is already in the basket. For example, stock 3 and count raised to 3 disable
                // this add button.
                if ((DbBasket[i].Variants.ToString() == Args) && (DbBasket[i].Stock == 0))
                {
                    //Блокируем кнопку добавления
                    button.IsEnabled = false;
                }
                Sum = Sum + DbBasket[i].Count;
                Sum_count = Sum_count + (DbBasket[i].Price * DbBasket[i].Count);
                var DbImages = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", DbBasket[i].Id_product).Result;
            }
            Col_tovar.Text = "В корзине " + Sum + " товаров на сумму " + Sum_count + " руб.";
            // Sum_count is price times count over all rows, so it is 0 only when every row's price
            // or count is 0.
            if (Sum_count > 0)
            {
                not_tovar_button.IsVisible = false;
                sendOrders.IsVisible = true;
                not_tovar.IsVisible = false;
            }
            else
            {
                Col_tovar.Text = "В корзине пока нет товаров";
                Col_tovar.IsVisible = true;
                not_tovar_button.IsVisible = true;
                not_tovar.IsVisible = true;
                sendOrders.IsVisible = false;
            }
        }
        //Метод удаления одной ячейки
        void Dell_var_korz(System.Object Sender, EventArgs args)
        {
            //производим обнуление суммы
            int Sum = 0;
            int Sum_count = 0;

            Button button = (Button)Sender;
            //Получаем ID ячейки
            String Args = button.CommandParameter.ToString();
            // Both the quantity label and the add button ("addbask") are looked up by name in the
            // same parent StackLayout as the pressed button.
            var Column = (((button.Parent) as StackLayout)).FindByName<Label>("count_binding");
            var Column_button = (((button.Parent) as StackLayout)).FindByName<Button>("addbask");
            // Reads the basket row for this variant. Its first entry decides between decrementing
            // and removing.
            var DbBasketall = _connection.QueryAsync<Basket>("SELECT * FROM basket  where variants=?", Args).Result;
            // Counts above 1 are decremented. At 1, the row is deleted instead, so the count never
            // reaches 0.
            if (DbBasketall[0].Count > 1)
            {
                Column.Text = (Convert.ToInt32(Column.Text) - 1).ToString();
                _connection.QueryAsync<Basket>("update  basket  set count=count-1  where variants=?", Args).Wait();
            }
            else
            {
                //Производим удаление из корзины и заменяем иконку на доступный к корзине
                _connection.QueryAsync<Basket>("delete from  basket  where variants=?", Args).Wait();
                // Clears add_basket on the product that owns this variant, found through the
                // variants table.
                _connection.QueryAsync<Product>("update  product  set add_basket=False where id in  (select product_id from variants where id=?)", Args).Wait();
                // The deleted row has to disappear from the layout, so the list is rebuilt with
                // the first image attached to each product.
                var DbBasketd = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,variants.stock-basket.count as stock,basket.date_add,basket.comment,product.body"+ cash_price + ",basket.variants,product.meta_title,product.meta_description,variants.price from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants").Result;
                for (int i = 0; i < DbBasketd.Count; i++)
                {
                    var DbImages = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", DbBasketd[i].Id_product).Result;
                    if (DbImages.Count != 0)
                    {
                        DbBasketd[i].Images_one = DbImages[0];
                    }
                }
                // Once the basket is empty, the remote basket node is deleted. Its key is the
                // Contact_info preference, falling back to FirebaseInstanceId and then to "0".
                if (DbBasketd.Count == 0)
                {
                    var firebase = new FirebaseClient("https://shop-cart.example/", new FirebaseOptions
                    {
                        AuthTokenAsyncFactory = () => Task.FromResult("YOUR_FIREBASE_AUTH_TOKEN")
                    }).Child("Vallaza").Child("basket").Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0")));
                    // Not awaited, so the method carries on while the remote delete runs.
                    firebase.DeleteAsync();
                }

                BindableLayout.SetItemsSource(basket_list, DbBasketd);
            }

            // The totals are always recomputed after a removal, whether the row was decremented or
            // deleted.
            var DbBasket = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,variants.stock-basket.count as stock,basket.date_add,basket.comment,basket.variants,product.meta_title,product.body"+ cash_price + ",product.meta_description,variants.price from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants").Result;
            //Получаем количество и сумму чего либо в корзине
            for (int i = 0; i < DbBasket.Count; i++)
            {
                // A non-zero remaining stock for this variant re-enables its add button, undoing
                // the lock set in Add_var_korz.
                if ((DbBasket[i].Variants.ToString() == Args) && (DbBasket[i].Stock != 0))
                {
                    //Производим разблокировку кнопки
                    Column_button.IsEnabled = true;
                }
                Sum = Sum + DbBasket[i].Count;
                Sum_count = Sum_count + (DbBasket[i].Price * DbBasket[i].Count);
                var DbImages = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", DbBasket[i].Id_product).Result;
                if (DbImages.Count != 0)
                {
                    DbBasket[i].Images_one = DbImages[0];
                }
            }
            Col_tovar.Text = "В корзине " + Sum + " товаров на сумму " + Sum_count + " руб.";
            Col_tovar.IsVisible = true;
            if (Sum_count > 0)
            {
                not_tovar_button.IsVisible = false;
                sendOrders.IsVisible = true;
            }
            else
            {
                Col_tovar.Text = "В корзине пока нет товаров";
                Col_tovar.IsVisible = false;
                not_tovar.IsVisible = true;
                not_tovar_button.IsVisible = true;
                sendOrders.IsVisible = false;
            }
        }
        //Кнопка возвращения назад для Android
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page goes to Home instead of
            // being popped.
            RootPage.NavigateFromMenu((int)MenuItemType.Home);
            return true;
        }

        async void Called(System.Object sender, EventArgs args)
        {
            // Waits 100 ms before pushing the popup with Rg.Plugins.Popup.
            await Task.Delay(100);
            //Открываем попап
            Navigation.PushPopupAsync(new Models.called_view());
        }
        async void SendOrders_ivent(System.Object sender, EventArgs args)
        {
            // The order button navigates to the Popup_window menu entry rather than sending
            // anything from this page.
            RootPage.NavigateFromMenu((int)MenuItemType.Popup_window);
        }
        async void GoMenu(System.Object sender, EventArgs args)
        {
            RootPage.NavigateFromMenu((int)MenuItemType.Home);
        }
        /// <summary>
        /// Image-loading event handlers that do nothing.
        /// </summary>
        private void ImageWave_Finish(object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
        }

        private void ImageWave_DownloadStarted(object sender, FFImageLoading.Forms.CachedImageEvents.DownloadStartedEventArgs e)
        {
        }

        
       
        async void OnSwiped(object Sender,EventArgs e)
        {
            // Hide_category_panel is async void, so the swipe handler returns before the slide-out
            // finishes.
            Hide_category_panel();
        }

        async Task RefreshDataAsync_Categories_list()
        {
            // This local connection, fetched again from the dependency service, shadows the
            // _connection field inside this method.
            var _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
            try
            {
                // Each category gets the children whose parent_id matches its Id, assigned to
                // Children, and the result becomes the ItemsSource of Categories_List_left. On any
                // exception, the list keeps its previous source.
                var Catalog_Product = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
                for (int i = 0; i < Catalog_Product.Count; i++)
                {
                    var Catalog_ProductChild = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", Catalog_Product[i].Id).Result;
                    for (int ii = 0; ii < Catalog_ProductChild.Count; ii++)
                    {
                        if (Convert.ToInt32(Catalog_Product[i].Id) == Convert.ToInt32(Catalog_ProductChild[ii].Parent_id))
                        {
                            Catalog_Product[i].Children = Catalog_ProductChild.ToList();
                        }
                    }
                }
                Categories_List_left.ItemsSource = Catalog_Product;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The tapped label's text holds a numeric category id, which is stored under "children_id"
        /// before navigating to menu_list. Convert.ToInt32 throws on non-numeric text.
        /// </summary>
        public async void OnItemSelected_list(Object Sender)
        {
            var label = (Label)Sender;
            int argument = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", argument);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        /// <summary>
        /// Does the same as OnItemSelected_list and is bound through
        /// ShortPressCommandSelectionCategories.
        /// </summary>
        async void Click_categories_list(Object Sender)
        {
            var label = (Label)Sender;
            int argument = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", argument);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
    }
}
