/*
 * A checkout page for the order whose id is kept in the "Order_view" preference. On appearing it
 * reads that order's lines from the local SQLite database and totals item count, sum and bonus
 * accrual. It then fills the customer fields from the stored account, loads payment and delivery
 * types, and asks the server for the delivery cost. The running totals live in fields that
 * OnAppearing zeroes and RefreshDataAsync_Categories adds to; the delivery picker, the bonus
 * checkbox and the send handler later read them to rebuild the button text. Sending posts the
 * order, clears the local basket, may start online payment, and deletes this device's basket node
 * in Firebase.
 */
using Vallaza.Controls;
using Vallaza.Models;
using FFImageLoading.Forms;
using Firebase.Database;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Toast;
using SQLite;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOrders_restart : ContentPage
    {
        /// <summary>
        /// The `as` cast yields null when the main page is not a MainPage, and every
        /// NavigateFromMenu call below would then throw.
        /// </summary>
        [Obsolete]
        MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;
        readonly SQLiteAsyncConnection _connection;
        /// <summary>
        /// Col, Sum and Cash_temp are per-send totals recomputed in SendOrders_ivent; the *_total
        /// fields are page totals built by RefreshDataAsync_Categories.
        /// </summary>
        int Col;
        int Sum;
        int Cash_temp;
        int Col_total;
        int Cash_temp_total;
        /// <summary>
        /// Bonus amount to spend: the account balance from RefreshDataAccount, set to Sum_total
        /// when the checkbox is ticked and the sum fits in the balance, and 0 for guests at send
        /// time.
        /// </summary>
        float Cash;
        float Sum_total;
        /// <summary>
        /// Always 0 when handed to Post_orders in the shown code.
        /// </summary>
        int payment_active;
        /// <summary>
        /// Last delivery cost returned by the server; 0 when no delivery type is stored or the
        /// server returns 0.
        /// </summary>
        float Check_Cost_Deliverys;
        ICommand shortPressCommandSelection;
        ICommand shortPressCommandSelectionCategories;
        /// <summary>
        /// SQL fragment appended after product.body in every basket query, so a cash column exists
        /// only when an account row is present. It takes the first price of the product's variants
        /// ordered by price, times product.cash over 100, and cuts the text before the dot: price
        /// 250 and cash 4 give 10.0, and substr keeps "10".
        /// </summary>
        string cash_price = "";
        /// <summary>
        /// Read only as the return value of Reset_tab_highlight.
        /// </summary>
        private readonly bool alive = false;
        //Отслеживание перемещения по категориям
        public ICommand ShortPressCommandSelection
        {
            get => shortPressCommandSelection;
            set
            {
                // Reference equality: only reassigning the very same command is skipped.
                // Menu_item_command builds new Command objects, so each of its calls raises a
                // notification.
                if (object.Equals(shortPressCommandSelection, value))
                    return;
                shortPressCommandSelection = value;
                OnPropertyChanged("ShortPressCommandSelection");
            }
        }
        //Отслеживание перемещения по товарам
        public ICommand ShortPressCommandSelectionCategories
        {
            get => shortPressCommandSelectionCategories;
            set
            {
                if (object.Equals(shortPressCommandSelectionCategories, value))
                    return;
                shortPressCommandSelectionCategories = value;
                OnPropertyChanged("ShortPressCommandSelectionCategories");
            }
        }

        /// <summary>
        /// The overlay stays IsVisible after this; it is only moved 500 units left over 200 ms and
        /// made transparent.
        /// </summary>
        public async void Hide_category_panel()
        {
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        public AddOrders_restart()
        {
            // The home indicator is auto-hidden only on iOS with a major version above 11.
            if (Device.RuntimePlatform == Device.iOS && (DeviceInfo.Version.Major > 11))
                On<iOS>().SetPrefersHomeIndicatorAutoHidden(true);
            // The overlay starts off-screen; the slide is not awaited, so the constructor
            // continues while it runs.
            InitializeComponent(); FilterOverlay.TranslateTo(-500, 0, 200); FilterOverlay.Opacity = 0;
            BindableLayout.SetItemTemplate(basket_list, new DataTemplate(LoadDataTemplate));
            Categories_List_left.ItemTemplate = CreateCategoryTemplate();
            // One connection, taken from the platform's ISQLiteConnector, serves every query on
            // this page.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

            //Установка программы външнего вида ПОДВАЛ
            TapGestureRecognizer tapHome = new TapGestureRecognizer();
            // Home tile: highlight it, schedule the reset, then make the overlay visible and slide
            // it from -500 back to 0.
            tapHome.Tapped += async (sender, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // The timer restores the footer tile to its resting look after one second, once,
                // as alive is false.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                // Opacity and visibility are set before the slide so the movement is seen.
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);
            TapGestureRecognizer tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (sender, e) =>
            {
                // The navigation task is not awaited; the handler returns at once.
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);
            TapGestureRecognizer tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
            };
            stckIvents.GestureRecognizers.Add(tapIvents);
            TapGestureRecognizer tapBascket = new TapGestureRecognizer();
            tapBascket.Tapped += (sender, e) =>
            {
                RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
            };
            stckBascket.GestureRecognizers.Add(tapBascket);
        }
        //Установка программы внешнего вида ПОДВАЛ
        private bool Reset_tab_highlight()
        {
            // Resting values that the tap handler changed.
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }

        /// <summary>
        /// Binds the two commands to OnItemSelected_list and Click_categories_list; OnAppearing
        /// calls this before loading the basket.
        /// </summary>
        [Obsolete]
        void Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }
        protected override async void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);

            // A string enumerates as characters, so an empty string gives the layout no items and
            // the basket view is emptied.
            BindableLayout.SetItemsSource(basket_list, "");
        }
        protected override async void OnAppearing()
        {
            // These are zeroed here because RefreshDataAsync_Categories adds to them. Without
            // this, a second appearance would double the totals: 700 would show as 1400.
            Sum_total = 0;
            Col_total = 0;
            Cash_temp_total = 0;

            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
            //Проверка авторизации
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!", Plugin.Toast.Abstractions.ToastLength.Short);
                // Nothing in this method enables the button again; only SendOrders_ivent does.
                sendOrders.IsEnabled = false;
            }
            else
            {
                // Fire-and-forget re-authorization; "11" is used when no login or password is
                // stored.
                InternetConnectGetPost.Async_Auorization_refresh(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
            }
            //Запрашиваем авторизованность аккаунта
            var rows = _connection.QueryAsync<Account>("select * from account").Result;
            if (rows.Count > 0)
            {
                cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
            }
            else
            {
                cash_price = "";
            }

            // RefreshDataAsync_Categories runs first so Sum_total is known when RefreshDataAccount
            // caps the shown balance against it.
            Menu_item_command(); await RefreshDataAsync_Categories();
            await RefreshDataAccount();
            await RefreshData_oplat();
            await RefreshData_Delivery();
            await RefreshDataAsync_Categories_list();
            // Guests see no bonus panels, and their accrual is zeroed so SendOrders_ivent sends 0.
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
        }
        /// <summary>
        /// Copies the first account row into the form and balance; the displayed balance is capped
        /// at the order sum. With Bals 500 and Sum_total 320, bals_text shows 320 while Cash stays
        /// 500.
        /// </summary>
        async Task RefreshDataAccount()
        {
            var rows = _connection.QueryAsync<Account>("select * from account").Result;
            if (rows.Count > 0)
            {
                check_bals.IsEnabled = true;
                bals_text.Text = Convert.ToString(rows[0].Bals);
                Cash = rows[0].Bals;
                CName.Text = rows[0].Name;
                CContact.Text = rows[0].Contact;
                CStreet.Text = rows[0].Streets;


                if (Sum_total < Convert.ToInt32(bals_text.Text))
                { bals_text.Text = Sum_total.ToString(); }
            }

        }

        /// <summary>
        /// The first stored payment type is preselected; Select_payment does nothing on change.
        /// </summary>
        async Task RefreshData_oplat()
        {
            var rows = _connection.QueryAsync<Type_payment>("select * from type_payment").Result;
            if (rows.Count > 0)
            {
                oplat_type.ItemsSource = rows; oplat_type.SelectedItem = rows[0];
            }
        }

        /// <summary>
        /// The delivery types are refreshed from the server first (awaited), then the cost is asked
        /// for the first stored type using the order lines serialised to JSON.
        /// </summary>
        async Task RefreshData_Delivery()
        {
            await InternetConnectGetPost.RefreshDataAsyncDelivery();
            //Расчитать цену доставки
            var rows = _connection.QueryAsync<Type_Delivery>("select * from type_Delivery").Result;
            var total = _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;
            var settings = new JsonSerializerSettings { };
            //Сумма расчета доставки
            // With no delivery types stored, no cost is asked for and the cost is zero.
            float Check = rows.Count > 0 ? await InternetConnectGetPost.Check_Cost_Delivery(JsonConvert.SerializeObject(total), rows[0].Id.ToString()) : 0;
            Check_Cost_Deliverys = Check;
            // A non-zero cost shows the cost label and lists types by NamePrice; a zero cost lists
            // them by Name and hides the label.
            if (Check_Cost_Deliverys != 0)
            {
                next_delivery.IsVisible = true;
                next_delivery.Text = "Стоимость доставки: " + Check_Cost_Deliverys + " руб.";
                Delivery_type.ItemDisplayBinding = new Binding("NamePrice");
            }
            else
            {
                Delivery_type.ItemDisplayBinding = new Binding("Name");
                next_delivery.IsVisible = false;
            }

            if (rows.Count > 0)
            {
                Delivery_type.ItemsSource = rows;
                Delivery_type.SelectedItem = rows[0];
            }


        }
        //Перерасчет цены доставки
        async void Select_delivery(object sender, EventArgs e)
        {
            // The stored type is found by name: the picker text is cut before its first "(". So
            // "A(B)" looks up "A", while text with no "(" or with "(" at index 0 is used whole.
            try
            {
                if (Delivery_type.SelectedIndex > -1)
                {
                    int strlen = 0;
                    string text_edit = Delivery_type.Items[Delivery_type.SelectedIndex];
                    strlen = text_edit.IndexOf("(");
                    string SelectText = text_edit;
                    if (strlen > 0)
                    {
                        SelectText = text_edit.Substring(0, strlen);
                    }

                    var rows = _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_Delivery where name=?", SelectText).Result;
                    var total = _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;
                    // rows[0] throws when no type has that name; the catch below then swallows it,
                    // and the previous cost and button text remain.
                    float Check = await InternetConnectGetPost.Check_Cost_Delivery(JsonConvert.SerializeObject(total), rows[0].Id.ToString());
                    Check_Cost_Deliverys = Check;
                    if (Check_Cost_Deliverys != 0)
                    {
                        next_delivery.IsVisible = true;
                        // The label and the button show the server-computed cost.
                        next_delivery.Text = "Стоимость доставки: " + Check_Cost_Deliverys + " руб.";
                        // The button shows the order sum plus this cost, as floats.
                        sendOrders.Text = "ОФОРМИТЬ ЗА " + (Sum_total + Check_Cost_Deliverys) + " руб.";

                    }
                    else
                    {
                        next_delivery.IsVisible = false;
                        sendOrders.Text = "ОФОРМИТЬ ЗА " + Sum_total + " руб.";
                    }
                }
            }
            catch (Exception) { }
        }

        //Выбор типа оплаты
        void Select_payment(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The label stays orange while the alert is open and is reset after it closes.
        /// </summary>
        async void Click_bals_info(object sender, EventArgs args)
        {
            clickbals.TextColor = Color.Orange;

            await Task.Delay(100);
            await DisplayAlert("Бонусная программа", "Баллы могут получать и использовать, только зарегестрированные пользователи!", "OK");
            clickbals.TextColor = Color.Default;
        }

        /// <summary>
        /// Loads the order lines, adds them into the page totals, attaches each product's first
        /// image and binds the list. It then checks stock for the basket table's rows. Col, Sum and
        /// Cash_temp are only zeroed here.
        /// </summary>
        async Task RefreshDataAsync_Categories()
        {

            Col = 0;
            Cash_temp = 0;
            Sum = 0;
            var rows = _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;
            for (int i = 0; i < rows.Count; i++)
            {
                // Example: lines (count 2, price 150, cash 3) and (count 1, price 400, cash 12)
                // give Col_total 3, Sum_total 700 and Cash_temp_total 18.
                Col_total += rows[i].Count;
                Cash_temp_total += Convert.ToInt32(rows[i].Cash) * rows[i].Count;
                Sum_total += rows[i].Price * rows[i].Count;
                // Rewritten on each line, so the last iteration's total is shown; with no lines,
                // the text is left as it was.
                next_bals.Text = "Вам будет начисленно " + Cash_temp_total + " бонусных рублей";
                var imagesadd = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=" + rows[i].Id_product).Result;
                // Only the first image is used; a product with no image rows keeps Images_one unset.
                if (imagesadd.Count != 0)
                    rows[i].Images_one = imagesadd[0];
            }

            Col_tovar.Text = "В корзине " + Col_total + " товаров на сумму " + Sum_total + " руб.";

            // Uses the delivery cost known at this moment; RefreshData_Delivery runs later in
            // OnAppearing and does not rewrite this text.
            sendOrders.Text = "ОФОРМИТЬ ЗА " + (Sum_total + Convert.ToDouble(Check_Cost_Deliverys)) + " руб.";

            if (Sum_total < Convert.ToInt32(bals_text.Text))
            {
                bals_text.Text = Sum_total.ToString();
            }
            BindableLayout.SetItemsSource(basket_list, rows);

            //Проверка на наличие на складе
            var rows1 = _connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,product.body" + cash_price + ",basket.date_add,basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants").Result;
            // Stock is checked one variant at a time against the server; any shortfall lowers
            // local stock and basket count to what is available and sends the user back to the
            // basket; later variants are not checked on this pass, and none offline.
            for (int i = 0; CrossConnectivity.Current.IsConnected && i < rows1.Count; i++)
            {

                // The base address comes from the "link_main" preference; a new HttpClient is made
                // for each variant.
                Uri URL = new Uri(Preferences.Get("link_main", "") + "/application_v2/main.php");
                var client = new System.Net.Http.HttpClient();
                var pairs = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string> ("id", rows1[i].Variants.ToString()),
                                new KeyValuePair<string, string> ("object", "stock_variant")
                            };
                var content = new FormUrlEncodedContent(pairs);
                HttpResponseMessage response = await client.PostAsync(URL, content).ConfigureAwait(true);
                string json = await response.Content.ReadAsStringAsync();
                Variants Variant_Stock = JsonConvert.DeserializeObject<Variants>(json.ToString());
                // Example: server stock 1 against a basket count of 3 sets both the local variant
                // stock and the basket count to 1.
                if (Variant_Stock.Stock < rows1[i].Count)
                {
                    var update = _connection.QueryAsync<Variants>("update variants set stock=" + Variant_Stock.Stock + "  where id=" + rows1[i].Variants).Result;
                    var update_basket = _connection.QueryAsync<Basket>("update basket set count=" + Variant_Stock.Stock + "  where variants=" + rows1[i].Variants).Result;

                    await DisplayAlert("Внимвние", "Нет нужного количества " + rows1[i].Meta_title + " на складе!", "OK");
                    await RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
                    break;
                }

            }

        }

        /// <summary>
        /// Returning true consumes the back press; the user goes to the basket instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
            return true;
        }
        async void Called(object sender, EventArgs args)
        {
            await Task.Delay(100);

            // The popup push is not awaited.
            Navigation.PushPopupAsync(new called_view());
        }

        async void SendOrders_ivent(object sender, EventArgs args)
        {
            // Disabled to block repeated taps; each branch below that finishes normally enables it
            // again.
            sendOrders.IsEnabled = false;
            string use_bals = "0";
            Col = 0;
            Sum = 0;
            Cash_temp = 0;
            var rows = await _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0"));
            var settings = new JsonSerializerSettings { };
            // The lines are serialised before the loop and sent as the order's item list.
            var ClientCatJson = JsonConvert.SerializeObject(rows);
            // These per-send totals only cap bals_text; Post_orders below is given the page totals
            // Col_total, Sum_total and Cash_temp_total.
            for (int i = 0; i < rows.Count; i++)
            {
                Col += rows[i].Count; //Количество товаров
                Cash_temp += Convert.ToInt32(rows[i].Cash) * rows[i].Count;
                Sum += rows[i].Price * rows[i].Count; //Подсчет суммы заказа
            }
            if (Sum < Convert.ToInt32(bals_text.Text))
            {
                bals_text.Text = Sum.ToString();
            }
            // Recomputing cash_price here affects only later queries, not the rows already read.
            var rows2 = _connection.QueryAsync<Account>("select * from account").Result;
            if (rows2.Count > 0)
            {
                cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
                bals_stack.IsVisible = true;
                next_bals.IsVisible = true;
            }
            else
            {
                cash_price = "";
                bals_stack.IsVisible = false;
                Cash = 0;
            }
            // Name and street must be non-empty and the contact must have at least 16 characters,
            // so an empty or 15-character contact is rejected. The alert is not awaited.
            if ((CName).Text == null || (CName).Text == "" || (CContact).Text == null || (CStreet).Text == null || (CStreet).Text == "" || (CContact).Text.Length < 16)
            {
                DisplayAlert("Оформление заказа", "Не все поля заполненны! Проверьте, личные данные!", "Ок");
                sendOrders.IsEnabled = true;
            }
            else
            {
                // Spending bonuses sends the displayed, capped balance and zeroes the accrual, so
                // such an order earns no bonus.
                if (check_bals.IsChecked)
                {
                    use_bals = bals_text.Text;
                    Cash_temp_total = 0;
                }
                else
                {
                    use_bals = "0";
                }
                payment_active = 0;
                string result_orders = await Post_orders(CName.Text, CContact.Text, CStreet.Text, CComents.Text, Col_total.ToString(), Sum_total.ToString(), ClientCatJson, use_bals, Convert.ToString(Cash_temp_total), payment_active);
                var rows1 = _connection.QueryAsync<Orders>("select * from orders").Result;
                // The order counts as placed only when a local orders row exists and the reply is
                // neither of the two error strings. The reply is then used as the order reference
                // for payment. The non-short-circuit & evaluates all three tests.
                if (rows1.Count > 0 & result_orders != "Not orders" & result_orders != "The remote server returned an error: (500) Internal Server Error.")
                {
                    // The local basket is emptied and every product's basket flag cleared only
                    // after a successful post.
                    var update = await _connection.QueryAsync<Product>("update  product  set add_basket=False where add_basket=True");
                    var rows_repl = await _connection.QueryAsync<Basket>("delete from basket");


                    if (await DisplayAlert("Оплата онлайн", "Хотите произвести оплату Онлайн?", "Оплатить", "Позже"))
                    {
                        // The preference acts as a handshake: it is set to "Платеж" before
                        // step_payment, and only the value "Платеж создан" afterwards opens the
                        // payment page.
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
                        // The alert is not awaited, so navigation to the orders list starts while
                        // it shows.
                        DisplayAlert("Заказ оформлен", "Отслеживайте статус заказа в личном кабинете!", "Ок"); await RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
                    }

                    // Removes the remote basket stored under this device's FirebaseInstanceId
                    // preference; DeleteAsync is not awaited.
                    ChildQuery dbref_basket = new FirebaseClient("https://shop-delivery-db.example/", new FirebaseOptions { AuthTokenAsyncFactory = () => Task.FromResult("YOUR_FIREBASE_AUTH_TOKEN") }).Child("basket").Child(Preferences.Get("FirebaseInstanceId", "0"));
                    dbref_basket.DeleteAsync();

                    sendOrders.IsEnabled = true;
                }
                else
                {
                    // On failure the local basket is kept, so the user can try again.
                    sendOrders.IsEnabled = true;
                    DisplayAlert("Ошибка при оформлении заказа!", "Попробуйте позже или свяжитесь  с нами!", "Ок");

                }

            }
        }
        /// <summary>
        /// No action is taken when a cached image finishes loading.
        /// </summary>
        void ImageWave_Finish(object sender, CachedImageEvents.FinishEventArgs e)
        {

        }

        /// <summary>
        /// No action is taken when an image download starts.
        /// </summary>
        void ImageWave_DownloadStarted(object sender, CachedImageEvents.DownloadStartedEventArgs e)
        {

        }

        /// <summary>
        /// Ticked: if the sum fits in the shown balance, the whole sum is paid by bonuses;
        /// otherwise Cash keeps the account balance. With Sum_total 700, balance 500 and delivery
        /// 200, the button reads 400. With Sum_total 320 and the balance capped to 320, it reads
        /// 200. Unticked: the full price and the accrual text come back.
        /// </summary>
        void Check_bals_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (check_bals.IsChecked)
            {
                if (Sum_total <= Convert.ToInt32(bals_text.Text))
                {
                    Cash = Sum_total;
                }
                sendOrders.Text = "ОФОРМИТЬ ЗА " + Convert.ToString(Sum_total - Cash + Convert.ToDouble(Check_Cost_Deliverys)) + " руб.";
                next_bals.Text = "Вам будет начисленно 0 бонусных рублей";
            }
            else
            {
                sendOrders.Text = "ОФОРМИТЬ ЗА " + (Sum_total + Convert.ToDouble(Check_Cost_Deliverys)) + " руб.";
                next_bals.Text = "Вам будет начисленно " + Cash_temp_total + " бонусных рублей";
            }
        }

    }
}
