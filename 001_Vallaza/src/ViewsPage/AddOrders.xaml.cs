/*
 * Checkout page for the cart. On appearing it reads the basket, product, variant and account
 * tables from local SQLite and adds up quantities, prices and cashback. It then refreshes delivery
 * and payment types from the server and checks each basket line's stock there. The delivery cost
 * comes from the server for the serialized basket and is added to the submit button's total, and
 * picking another delivery type repeats that request. Submitting checks the contact fields and
 * posts the order with points to deduct and cashback to accrue. On success it clears the local
 * basket and its Firebase copy, then offers online payment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Vallaza.Models;
using System.Threading.Tasks;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using System.Net.Http;
using Plugin.Connectivity;
using SQLite;
using Plugin.Connectivity.Abstractions;
using Firebase.Database;
using Firebase.Database.Query;
using Vallaza.Controls;
using Newtonsoft.Json;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOrders : ContentPage
    {

        #region command
        private ICommand _shortPressCommandSelection;
        /// <summary>
        /// Command bound from XAML, assigned by Menu_item_command. The setter raises a change
        /// notification only when a different instance is assigned, and each call there creates new
        /// Command objects, so bindings refresh on every appearance.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get
            {
                return _shortPressCommandSelection;
            }
            set
            {
                if (!Equals(_shortPressCommandSelection, value))
                {
                    _shortPressCommandSelection = value;

                    OnPropertyChanged("ShortPressCommandSelection");
                }

            }
        }

        private ICommand _shortPressCommandSelectionCategories;
        /// <summary>
        /// Same pattern as ShortPressCommandSelection, holding the categories command built in
        /// Menu_item_command.
        /// </summary>
        public ICommand ShortPressCommandSelectionCategories
        {
            get
            {
                return _shortPressCommandSelectionCategories;
            }
            set
            {
                if (!Equals(_shortPressCommandSelectionCategories, value))
                {
                    _shortPressCommandSelectionCategories = value;

                    OnPropertyChanged("ShortPressCommandSelectionCategories");
                }
            }
        }
        #endregion
        /// <summary>
        /// Статус устройства
        /// </summary>
        readonly bool alive = false;
         /// <summary>
         /// Количество товаров в корзине
         /// </summary>
        int Col_total;

        /// <summary>
        /// Баллы офлайн
        /// </summary>
        int bals;

        /// <summary>
        /// Бонусные баллы офлайн
        /// </summary>
        int Cash_temp_total;
        /// <summary>
        ///  Строка для запроса офлайн
        /// </summary>
        string cash_price = "";

        /// <summary>
        /// Кешбэк офлайн
        /// </summary>
        float Cash;

        /// <summary>
        /// Сумма корзины офлайн
        /// </summary>
        float Sum_total;

        /// <summary>
        /// Соединение с БД
        /// </summary>
        private readonly SQLiteAsyncConnection _connection;

        /// <summary>
        /// Выбраная система оплаты
        /// </summary>
        int payment_active;

        /// <summary>
        /// Стоимсоть доставки
        /// </summary>
        float Check_Cost_Deliverys;

        /// <summary>
        /// Every navigation on this page goes through this cast. It yields null when the
        /// application's main page is not a MainPage.
        /// </summary>
        [Obsolete]
        MainPage RootPage => Application.Current.MainPage as MainPage;

		/// <summary>
        /// Отлючения оверлейного экрана фильтрации и категорий
        /// </summary>
		public async void Hide_category_panel()
        {

            // Slides the overlay 500 units left, off screen, and only makes it transparent after
            // the animation has finished.
            await FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;

        }
        public AddOrders()
        {

            // On iOS 12 and later, asks the system to auto-hide the home indicator on this page.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                if (Xamarin.Essentials.DeviceInfo.Version.Major > 11)
                {
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
            }

            InitializeComponent();
            // Each basket row is built by ProductTemplate with root set to this page, so the
            // template can reach back into it.
            BindableLayout.SetItemTemplate(basket_list, new DataTemplate(() => new ProductTemplate { root = this }.LoadDataTemplate()));
            // Starts the filter overlay off screen and transparent. The animation is not awaited,
            // so construction goes on while it runs.
            FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;
            // One connection, obtained from the platform service, is shared by every query on this
            // page.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

            // Нижний конгтрол меню и фильтрации

            var tapHome = new TapGestureRecognizer();
            // The Home tab opens the filter overlay: it highlights the tab, then slides the
            // overlay in from the left.
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Xamarin.Forms.Color.FromHex("11183c");
                // Restores the pressed look after one second. The timer repeats only while alive
                // is true, and it is false, so it fires once.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0);
            };
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            // Each remaining tab only switches the root page through NavigateFromMenu with its
            // menu item.
            tapOrders.Tapped += (sender, e) => { RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en); };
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
        /// Зтемнение управляющей кнопки меню (нижней)
        /// </summary>
        bool Reset_tab_highlight()
        {
            // Puts back the tab's normal colour and dimmed opacity. Returning alive tells
            // Device.StartTimer whether to repeat.
            stckHome.BackgroundColor = Xamarin.Forms.Color.FromHex("1a224d");
            stckHome.Opacity = 0.8;
            return alive;
        }


        [Obsolete]
        /// <summary>
        /// Команды фильтрации и категори
        /// </summary>
        void Menu_item_command()
        {
            // Called from OnAppearing, so both selection commands are rebuilt each time the page
            // is shown.
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }
        protected override async void OnDisappearing()
        {
            // RefreshDataAsync_Categories adds to these totals instead of assigning them. Without
            // this reset, showing the page again would count the basket twice. Only Sum_total is
            // also zeroed in OnAppearing.
            Sum_total = 0;
            Col_total = 0;
            Cash_temp_total = 0;
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0);
            // An empty string is an empty character sequence, so the rendered basket list is
            // cleared.
            BindableLayout.SetItemsSource(basket_list, "");

        }

        protected override async void OnAppearing()
        {
            indicator_load.IsRunning = true;
            Sum_total = 0;
            // Without a connection the page still loads local data, but the submit button stays
            // disabled.
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");

                sendOrders.IsEnabled = false;
            }
            else
            {
                // Refreshes authorization with the stored login and password, using "11" for
                // either one when it is absent.
                InternetConnectGetPost.Async_Auorization_refresh(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
            }
            // Whether an account row exists decides if the basket queries include a cashback
            // column.
            List<Account> rows = _connection.QueryAsync<Account>("select * from account").Result;
            if (rows.Count > 0)
            {
                // Fragment spliced into every basket query. It takes the lowest variant price,
                // multiplies it by product.cash per hundred, and cuts the text at the decimal
                // point. Example: price 1250, cash 4 gives 50.0, INSTR finds '.' at 3, and substr
                // keeps "50".
                cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
            }
            else
            {
                cash_price = "";
            }
            CComents.Text = "";
            Menu_item_command();

            // The basket loads first so that Sum_total is set before RefreshDataAccount caps the
            // points against it. The button text written there uses the delivery cost already
            // stored before RefreshData_Delivery runs.
            await RefreshDataAsync_Categories();
            await RefreshData_Delivery();
            RefreshDataAccount();
            await RefreshData_oplat();
            await RefreshDataAsync_Categories_list();

            // Guests get no points panel, and their cashback total is zeroed so nothing is sent to
            // accrue.
            if (rows.Count > 0)
            {
                bals_stack.IsVisible = true;
                next_bals.IsVisible = true;
            }
            else
            {
                bals_stack.IsVisible = false;
                Cash_temp_total = 0;
                next_bals.IsVisible = false;
            }

            indicator_load.IsRunning = false;
        }

        private void ImageWave_Finish(object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
        }

        private void ImageWave_DownloadStarted(object sender, FFImageLoading.Forms.CachedImageEvents.DownloadStartedEventArgs e)
        {
        }

        /// <summary>
        /// Usable points are capped at the cart sum, and this text is later sent as the points to
        /// deduct. Example: balance 500 and sum 320 show 320, while balance 200 shows 200.
        /// </summary>
        private void RefreshDataAccountRefresh_bals()
        {
            if ((Sum_total < Convert.ToInt32(bals)))
            {

                bals_text.Text = Sum_total.ToString();

            }
            else
            {
                bals_text.Text = bals.ToString();
            }
        }
		/// <summary>
        /// Обновления данных аккаунта и баллов
        /// </summary>
		private void RefreshDataAccount()
        {
            // Only the first account row is used. It fills the point balance, enables the points
            // checkbox and prefills name, contact and street.
            var query_account = _connection.QueryAsync<Account>("select * from account");

            List<Account> rows = query_account.Result;
            if ((System.Convert.ToInt32(rows.Count) > 0))
            {

                check_bals.IsEnabled = true;
                bals = rows[0].Bals;

                RefreshDataAccountRefresh_bals();

                // Cash holds the same point balance as bals, as a float.
                Cash = rows[0].Bals;


                CName.Text = rows[0].Name;

                CContact.Text = rows[0].Contact;
                CStreet.Text = rows[0].Streets;

            }

        }

        /// <summary>
        /// Обновление типов оплаты с сервера
        /// </summary>
        /// <returns></returns>
        private async Task RefreshData_oplat()
        {
            // Any exception is swallowed, so the payment picker keeps whatever source it had
            // before.
            try
            {

              

                
                //Обновляем тип оплаты
              
                await InternetConnectGetPost.RefreshDataAsyncPayment();

  

                // After the server refresh call, payment types are read back from the local
                // type_payment table.
                var query = _connection.QueryAsync<Type_payment>("select * from type_payment");

                List<Type_payment> rows = query.Result;

                if (System.Convert.ToInt32(rows.Count) > 0)
                {
                   
                    oplat_type.ItemsSource = rows;
                    // The first payment type is preselected so the picker is never left without a
                    // selection when rows exist.
                    oplat_type.SelectedItem = rows[0];
                }

      
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Обновление типов здоставки с сервера
        /// </summary>
        /// <returns></returns>
        private async Task RefreshData_Delivery()
        {
            try
            {

                // Обновляем тип доставки

                await InternetConnectGetPost.RefreshDataAsyncDelivery();

                

                var query = _connection.QueryAsync<Type_Delivery>("select * from type_Delivery");



                // Unlike the basket list query, this one also selects variants.name. The rows are
                // serialized to JSON as the cart sent for the cost check.
                var query_basket = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,basket.date_add,product.body"+ cash_price + ",basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price,variants.name from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants");


				List<Type_Delivery> rows = query.Result;
				List<Basket_views> basket_rows = query_basket.Result;

				string JsonString = JsonConvert.SerializeObject(basket_rows);
				// rows[0] throws when no delivery types are cached. The catch swallows it, so
				// the picker keeps its old source and the cost is not updated. The first cached
				// type's cost is requested before the picker is filled.
				Check_Cost_Deliverys = await InternetConnectGetPost.Check_Cost_Delivery(JsonString, rows[0].Id.ToString());

                // A nonzero cost shows the cost label and switches picker items to NamePrice. Zero
                // hides the label and shows plain names.
                if (Check_Cost_Deliverys != 0)
                {

                    next_delivery.IsVisible = true;
                    next_delivery.Text = "Стоимость доставки: " + Check_Cost_Deliverys.ToString() + " руб.";
                    
                    Delivery_type.ItemDisplayBinding = new Binding("NamePrice");

                }
                else
                {
                    Check_Cost_Deliverys = 0;
                    Delivery_type.ItemDisplayBinding = new Binding("Name");
                    next_delivery.IsVisible = false;
                }



                if (System.Convert.ToInt32(rows.Count) > 0)
                {

                  
                    // Setting the source and selecting index 0 can raise Select_delivery, which
                    // asks for the cost again for the chosen type.
                    Delivery_type.ItemsSource = rows;
                    Delivery_type.SelectedItem = rows[0];
                    Delivery_type.SelectedIndex = 0;

                }
            }
            catch (Exception e)
            {

            }

        }
        private void Select_payment(object sender, EventArgs e)
        {
        }
        private async void Select_delivery(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is chosen, for example while the source is
                // being replaced.
                if (Delivery_type.SelectedIndex > -1)
                {
                    int otstup = 0;
                    var text = Delivery_type.Items[Delivery_type.SelectedIndex];
                    // Picker text may carry a parenthesised suffix, and only the part before "("
                    // is used to find the type by name. Example: "Pickup(free)" becomes "Pickup".
                    // Text with "(" at index 0, or with no "(" at all, is used unchanged.
                    otstup = text.IndexOf("(");
                    var split_tex = text;
                    if (otstup > 0)
                    {
                        split_tex = text.Substring(0, otstup);
                    }

                    var query = _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_Delivery where name=?", split_tex);

                    var query_basket = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,basket.date_add,product.body" + cash_price + ",basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price,variants.name from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants");

                    List<Basket_views> basket_rows = query_basket.Result;

                    List<Type_Delivery> rows = query.Result;

                    string JsonString = JsonConvert.SerializeObject(basket_rows);
                    // Cost is requested for the first type row matching that name. With no match,
                    // rows[0] throws and the catch below leaves the label and button as they were.
                    Check_Cost_Deliverys = await InternetConnectGetPost.Check_Cost_Delivery(JsonString, rows[0].Id.ToString());

                    if (Check_Cost_Deliverys != 0)
                    {

                        next_delivery.IsVisible = true;
                        // The label and the button show the server-computed cost.
                        next_delivery.Text = "Стоимость доставки: " + Check_Cost_Deliverys.ToString() + " руб.";
                        sendOrders.Text = "ОФОРМИТЬ ЗА " + (Sum_total + Check_Cost_Deliverys).ToString() + " руб.";
						RefreshDataAccountRefresh_bals();
					}
                    else
                    {
                        next_delivery.IsVisible = false;
                        // With no delivery charge, the button shows the cart sum alone.
                        sendOrders.Text = "ОФОРМИТЬ ЗА " + Sum_total.ToString() + " руб.";
                    }

                }
            }
            catch (Exception es)
            {

            }
        }
        /// <summary>
        /// Заполнение корзины и проверка наличия товара
        /// </summary>
        private async Task RefreshDataAsync_Categories()
        {
            try
            {





                // Rows carry the cashback column only when cash_price was set for a registered
                // user.
                var query = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,product.body"+ cash_price + ",basket.date_add,basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price from basket , product,variants where basket.id_product = product.id and variants.id = basket.variants");
                List<Basket_views> rows = await query;

                int basket_count = rows.Count;
                int i = 0;
                // Each line adds to the running totals. Example: 2 units at price 300 with cash 15
                // add 2 items, 600 to the sum and 30 to cashback.
                while (i < basket_count)
                {

                    Col_total = Col_total + rows[i].Count;

                    Cash_temp_total = (Cash_temp_total + Convert.ToInt32(rows[i].Cash) * rows[i].Count);

                    Sum_total = (Sum_total + (rows[i].Price * rows[i].Count));
                    next_bals.Text = "Вам будет начисленно " + Cash_temp_total.ToString() + " бонусных рублей";

                    // The first image found for the product is attached so the row template can
                    // show it. Products with no images keep none.
                    var query_images = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", rows[i].Id_product);

                    List<Images> product_images = await query_images;
                    if (System.Convert.ToInt32(product_images.Count) != 0)
                    {

                        rows[i].Images_one = product_images[0];

                    }

                    i++;
                }
                Col_tovar.Text = "В корзине " + Col_total.ToString() + " товаров на сумму " + Sum_total.ToString() + " руб.";
                sendOrders.Text = "ОФОРМИТЬ ЗА " + ((Sum_total + Convert.ToDouble(Check_Cost_Deliverys))).ToString() + " руб.";
				RefreshDataAccountRefresh_bals();
                // Rows are bound only after the totals and images are filled in, so the list
                // renders complete items.
                BindableLayout.SetItemsSource(basket_list, rows);

                //Проверяем наличие товара на складе 
                var query_refresh = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,product.body"+ cash_price + ",basket.date_add,basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price from basket , product,variants where basket.id_product = product.id and variants.id = basket.variants");
                List<Basket_views> rows_repl = await query_refresh;

                basket_count = rows_repl.Count;
                i = 0;

                // Each line's variant id is posted with object "stock_variant" to main.php under
                // the stored link_main base, and the reply is read as a Variants object.
                while (i < basket_count)
                {
                    //Проверяем есть ли товар на складе
                    Uri _Url = new Uri(Preferences.Get("link_main", "") + "/application_v2/main.php");
                    HttpClient httpClient = new HttpClient();
                    var httpContent = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("id", rows_repl[i].Variants.ToString()), new KeyValuePair<string, string>("object", "stock_variant") });

                    var postResult = await httpClient.PostAsync(_Url, httpContent).ConfigureAwait(true);
                    string parsed_content = await postResult.Content.ReadAsStringAsync();
                    Variants variants_stock = Newtonsoft.Json.JsonConvert.DeserializeObject<Variants>(parsed_content.ToString());
                    // When server stock is below the requested count, the local variant stock and
                    // the basket count are set to the server stock. Example: stock 1 and count 3
                    // leave count 1. Then an alert is shown and the basket page opens, and the
                    // loop stops at the first shortfall.
                    if (variants_stock.Stock < rows_repl[i].Count)
                    {

                        // обнлвляем корзину и переходим в него
                        var updated_variants = _connection.QueryAsync<Variants>("update variants set stock=?  where id=?", variants_stock.Stock, rows_repl[i].Variants).Result;
                        var updated_basket = _connection.QueryAsync<Basket>("update basket set count=?  where variants=?", variants_stock.Stock, rows_repl[i].Variants).Result;
                        await DisplayAlert("Внимвние", "Нет нужного количества " + rows_repl[i].Meta_title + " на складе!", "OK");
                        await RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
                        break;


                    }
                    i++;
                }




            }
            catch (Exception e)
            {

            }





        }

        /// <summary>
        /// Returning true consumes the hardware back press after sending the user to the basket
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);

            return true;
        }

        private async void Called(object sender, EventArgs args)
        {
            // The short pause comes before the called_view popup opens. The push is not awaited,
            // so the handler ends while it shows.
            await Task.Delay(100);




            Navigation.PushPopupAsync(new called_view());
        }


        private async void Click_bals_info(object sender, EventArgs args)
        {
            // The label is tinted orange while the bonus programme alert is open, then restored
            // after it closes.
            clickbals.TextColor = Xamarin.Forms.Color.Orange;
            await Task.Delay(100);


            await DisplayAlert("Бонусная программа", "Баллы могут получать и использовать, только зарегестрированные пользователи!", "OK");
            clickbals.TextColor = Xamarin.Forms.Color.Default;
        }



        [Obsolete]
        private async void SendOrders_ivent(object sender, EventArgs args)
        {


            // Disabled at once to block repeated submits. Every outcome below enables it again.
            sendOrders.IsEnabled = false;

            string bals_otnimat = "0";

            // A snapshot of the basket, with variant names, is serialized as the order's line
            // items.
            var basket_lines = await _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,basket.date_add,product.body"+ cash_price + ",basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price,variants.name from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants");

            string JsonString = JsonConvert.SerializeObject(basket_lines);




            // Name and street must be non-empty, and contact must be present and at least 16
            // characters. Otherwise the order is not posted.
            if (CName.Text == null || CName.Text == "" || CContact.Text == null || CStreet.Text == null || CStreet.Text == "" || CContact.Text.Length < 16)
            {
                DisplayAlert("Оформление заказа", "Не все поля заполненны! Проверьте, личные данные!", "Ок");
                sendOrders.IsEnabled = true;
            }
            else
            {


              
                // Spending points cancels cashback accrual for this order and deducts the capped
                // amount shown in bals_text.
                if ((check_bals.IsChecked == true))
                {
                    Cash_temp_total = 0;
                    bals_otnimat = bals_text.Text;
                }
                else
                {
                    bals_otnimat = "0";
                }

                // payment_active is always 0 when the order is posted.
                payment_active = 0;
                string result_orders = await Post_ordersAsync(CName.Text, CContact.Text, CStreet.Text, CComents.Text, Col_total.ToString(), Sum_total.ToString(), JsonString, bals_otnimat, System.Convert.ToString(Cash_temp_total), payment_active);

                var query_account = _connection.QueryAsync<Orders>("select * from orders");
                List<Orders> rows = query_account.Result;

                // Success needs at least one row in the local orders table and a result that is
                // neither "Not orders" nor the server 500 message. Either check failing shows the
                // error alert.
                if (((Convert.ToInt32(rows.Count) > 0) & result_orders != "Not orders") & result_orders != "The remote server returned an error: (500) Internal Server Error.")
       
                {

                    // Clears add_basket flags on products and empties the local basket once the
                    // order is accepted.
                    await _connection.QueryAsync<Product>("update  product  set add_basket=False where add_basket=True");

                    await _connection.QueryAsync<Basket>("delete from basket");


                    //Стираем корзину в фаербейз

                    var firebase = new Firebase.Database.FirebaseClient("https://orders-db.example/",
                        new Firebase.Database.FirebaseOptions
                        {
                            AuthTokenAsyncFactory = () => Task.FromResult("YOUR_FIREBASE_AUTH_TOKEN")
                        }).Child("Vallaza").Child("basket").Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0")));
                    // The remote basket copy is keyed by Contact_info, falling back to
                    // FirebaseInstanceId and then "0". Delete errors are ignored so checkout goes
                    // on.
                    try { await firebase.DeleteAsync(); } catch (Exception) { }



                    //Диалоговое окно с предложением произвести оплату 
                    if (await DisplayAlert("Оплата онлайн", "Хотите произвести оплату Онлайн?", "Оплатить", "Позже"))
                    {
                        // Seeds the status preference before step_payment. Only the value "Платеж
                        // создан" afterwards opens the payment page. Any other value, including
                        // this seed, shows the error and opens the orders page.
                        Preferences.Set("Return_post_Payment", "Платеж");
                        await InternetConnectGetPost.step_payment(result_orders);

                        if (Preferences.Get("Return_post_Payment", "Платеж") == "Платеж создан")
                        {

                            RootPage.NavigateFromMenu((int)MenuItemType.PaymentYC);
                        }
                        else
                        {
                            
                            await DisplayAlert("Ошибка при создании платежа", "", "OK");
                            await RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                        }
                    }
                    else
                    {
                        DisplayAlert("Заказ оформлен", "Отслеживайте статус заказа в личном кабинете!", "Ок");
                        await RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                    }


                    // Enabled again after the success path, so returning to this page allows a new
                    // submit.
                    sendOrders.IsEnabled = true;
                }
                else
                {
                    DisplayAlert("Ошибка при оформлении заказа!", "Попробуйте позже или свяжитесь  с нами!", "Ок");
                    sendOrders.IsEnabled = true;
                }
            }


        }
    }
}
