/*
 * Places an order with the server, copies it into the local SQLite store and keeps the category
 * side panel filled from the server. Post_orders looks up payment and delivery ids by the selected
 * picker labels and posts a form. When the server returns an order id, it writes an Orders row and
 * copies the basket rows of the order held in the "Order_view" preference under that id.
 * RefreshDataAsync_Categories_list downloads the category tree, rewrites the local Categories and
 * Categories_children tables when needed and binds the tree to the left list. The two category
 * handlers parse a category id from the tapped label, store it as "children_id" and navigate to
 * the list page.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vallaza.Models;

namespace Vallaza.ViewsPage
{
    public partial class AddOrders_restart : ContentPage
    {
        /// <summary>
        /// Returns the server's order id on success, or "Not orders" when offline, when the server
        /// answers "Not orders" or when any step inside the try throws. Col and Sum must parse as
        /// numbers, because they are converted when the local Orders row is built.
        /// </summary>
        private async Task<String> Post_orders(String Name, String Contact, string Street, String Coments, String Col, String Sum, String items, String Bals, string cash_teck, int payments_actives)
        {
            // Placeholder kept only when the server sends back an empty body. In that case the
            // Convert.ToInt32(IdOrd) below throws, the catch handles it and the method returns
            // "Not orders".
            string IdOrd = "Не выдан";
            int connected;
            // Connectivity is read once here and gates the whole network branch below.
            if (CrossConnectivity.Current.IsConnected == false)
            { connected = 0; }
            else { connected = 1; }

            // These lookups run before the connectivity check. They use the class-level
            // connection, and .Result blocks until the query finishes. An empty result only fails
            // later, at Payment[0] inside the try.
            List<Type_payment> Payment = _connection.QueryAsync<Type_payment>("SELECT * FROM type_payment where name=?", oplat_type.Items[oplat_type.SelectedIndex]).Result;

            int pos = 0;
            string Delive = Delivery_type.Items[Delivery_type.SelectedIndex];
            // The delivery picker label may carry extra text in parentheses, which the local
            // type_delivery names lack. For "Courier (200)" pos is 8, so "Courier " is looked up,
            // with the trailing space kept.
            pos = Delive.IndexOf("(");
            string Delive_new = Delive;

            // pos > 0, not pos >= 0, so a label that starts with "(" is looked up whole.
            if (pos > 0)
            {
                Delive_new = Delive.Substring(0, pos);

            }

            List<Type_Delivery> Delivery = _connection.QueryAsync<Type_Delivery>("SELECT * FROM type_delivery  where name=?", Delive_new).Result;

            if (connected == 1)
            {

                // This local connection hides the class-level one for the rest of the branch. All
                // inserts below go through it.
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    String Key_M = Preferences.Get("avtorization", "1");

                    // The endpoint is built from the "link_main" preference. If that preference is
                    // unset, the result is a relative string and the Uri constructor throws
                    // outside the try.
                    Uri Url = new Uri("" + Preferences.Get("link_main", "") + "/application_v2/Add_orders.php");
                    HttpClient client_orders = new HttpClient();

                    // Posted as a form. Payment and delivery are sent as local table ids, not
                    // labels, and Bals is sent as the coupon discount.
                    var Orders_data = new FormUrlEncodedContent(new[]
                     {
          new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
          new KeyValuePair<string, string>("endatas", "0"),
          new KeyValuePair<string, string>("base_id", Preferences.Get("FirebaseInstanceId", "0")),
          new KeyValuePair<string, string>("user_id", Preferences.Get("user_id", 0).ToString()),
          new KeyValuePair<string, string>("name", Name),
          new KeyValuePair<string, string>("contact", Contact),
          new KeyValuePair<string, string>("street", Street),
          new KeyValuePair<string, string>("coments", Coments),
          new KeyValuePair<string, string>("col", Col),
          new KeyValuePair<string, string>("sum", Sum),
          new KeyValuePair<string, string>("item", items),
          new KeyValuePair<string, string>("payment_type", Payment[0].Id.ToString()),
          new KeyValuePair<string, string>("cash", cash_teck),
          new KeyValuePair<string, string>("check_cash", "0"),
          new KeyValuePair<string, string>("delivery_type", Delivery[0].Id.ToString()),
          new KeyValuePair<string, string>("coupon_discount", Bals),
          new KeyValuePair<string, string>("payment_active", payments_actives.ToString())
         });
                    var response = await client_orders.PostAsync(Url, Orders_data).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // The contact is saved as soon as any response arrives, even if the server
                    // then refuses the order.
                    Preferences.Set("Contact_info", Contact);

                    // The literal body "Not orders" is the server's refusal signal. Any other body
                    // is taken as an order id.
                    if (response_string.ToString() != "Not orders")
                    {
                        if (response_string.ToString() != null && response_string.ToString() != "")
                        {
                            IdOrd = response_string.ToString();

                            // A non-zero Bals means points were spent on this order, so the stored
                            // account balance is reset to zero.
                            if (Bals != "0")
                            {
                                _connection.QueryAsync<Account>("update  account set  bals=0");
                            }

                        }

                        // The local total adds the delivery cost held in Check_Cost_Deliverys to
                        // the posted sum. For Sum "1500" and a delivery cost of 200, Sum_payment
                        // is 1700.
                        Orders models_orders_item = new Orders()
                        {
                            Date_add = DateTime.Now.ToString(),
                            Payment = Payment[0].Id,
                            Delivery = Delivery[0].Id,
                            Comments = Coments,
                            Sum_payment = (float.Parse(Sum) + Check_Cost_Deliverys),
                            Count_product = Convert.ToInt32(Col),
                            Name = Name,
                            Streets = Street,
                            Contact = Contact,
                            Order_id = Convert.ToInt32(IdOrd),
                            Status = "Принят",
                            Status_payment = "Ждет оплаты"
                        };
                        await _connection.InsertAsync(models_orders_item);



                        // Reads the basket lines of the order held in the "Order_view" preference.
                        // The product text column is chosen by appending cash_price to
                        // "product.body", and the rows are joined with product and variants.
                        List<Basket_views> rows = _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;

                        // Each basket line is copied into a new order_products row under the
                        // server's order id, so the order's items can later be found by that id.
                        for (int i = 0; i < rows.Count; i++)
                        {
                            Order_products models_order_products_item = new Order_products()
                            {
                                Variant_Id = rows[i].Variants,
                                Id_product = rows[i].Id_product,
                                Id_order = IdOrd,
                                Comments = rows[i].Comments,
                                Count = rows[i].Count,
                                Date_add = DateTime.Now.ToString()
                            };
                            await _connection.InsertAsync(models_order_products_item);
                        }

                        return IdOrd;

                    }
                    else
                    {
                        DisplayAlert("Ошибка при оформлении заказа!", "Попробуйте позже или свяжитесь  с нами!", "Ок");
                        // The alert is not awaited, so "Not orders" is returned while the dialog
                        // may still be showing.
                        return "Not orders";


                    }
                }
                catch (Exception)
                {
                    // Network errors, an empty lookup result and a non-numeric order id all end up
                    // here.
                    return "Not orders";

                }
            }
            else
            {
                return "Not orders";
            }



        }

        /// <summary>
        /// A swipe on the panel only closes it.
        /// </summary>
        async void OnSwiped(Object Sender, System.EventArgs e)
        {
            Hide_category_panel();
        }





        /// <summary>
        /// Offline, nothing is downloaded and the list keeps its current ItemsSource.
        /// </summary>
        private async Task RefreshDataAsync_Categories_list()
        {
            int connected;
            if (CrossConnectivity.Current.IsConnected == false)
            { connected = 0; }
            else { connected = 1; }


            if (connected == 1)
            {
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                String link = Preferences.Get("link_main", "") + "/application/categories.php?K_E_Y=YOUR_API_KEY&endatas=6";
                String Key_M = Preferences.Get("avtorization", "1");

                using (var webClient = new WebClient())
                {
                    var categories_json = await webClient.DownloadStringTaskAsync(new Uri(link + "&key_m=" + Key_M));

                    // The server answers with this fixed marker string instead of JSON when it has
                    // no category data to give. In that case the local tables and the list are
                    // left untouched.
                    if (categories_json.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var received_list = JsonConvert.DeserializeObject<List<Categories>>(categories_json.ToString()).ToList();

                        // The preference key only records that categories were stored before. Once
                        // it exists, the tables are rebuilt only when the stored row count differs
                        // from the received count.
                        if (Preferences.ContainsKey("Count_Categories") == true)
                        {
                            var stored_categories = await _connection.QueryAsync<Categories>("SELECT * FROM Categories");

                            // Only the top-level count is compared. A change in names or in child
                            // categories with the same top-level count is not written to the local
                            // tables.
                            if (stored_categories.Count != received_list.Count)
                            {
                                Preferences.Set("Count_Categories", received_list.Count.ToString());

                                // Both tables are cleared together, so old children are never left
                                // pointing at replaced parents.
                                await _connection.DeleteAllAsync<Categories>();
                                await _connection.DeleteAllAsync<Categories_children>();

                                for (int i = 0; i < received_list.Count; i++)

                                {
                                    Categories s = new Categories()
                                    {
                                        Id = received_list[i].Id,
                                        Parent_id = received_list[i].Parent_id,
                                        Name = received_list[i].Name,
                                        Url = received_list[i].Url,
                                        Image = received_list[i].Image
                                    };

                                    // Children come nested in each top-level item of the JSON.
                                    // They are stored as separate rows, linked to their parent by
                                    // Parent_id.
                                    if (received_list[i].Children != null)
                                    {
                                        ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received_list[i].Children);
                                        if (received_children.Count > 0)
                                        {
                                            for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                            {
                                                Categories_children models_chi = received_children[i_chil];

                                                await _connection.InsertAsync(models_chi);
                                            }
                                        }
                                    }


                                    await _connection.InsertAsync(s);
                                }

                            }
                        }
                        else
                        {
                            // First run: the count is recorded and every category and child is
                            // inserted with no comparison.
                            Preferences.Set("Count_Categories", received_list.Count.ToString());

                            for (int i = 0; i < received_list.Count; i++)

                            {
                                Categories s = new Categories()
                                {
                                    Id = received_list[i].Id,
                                    Parent_id = received_list[i].Parent_id,
                                    Name = received_list[i].Name,
                                    Url = received_list[i].Url,
                                    Image = received_list[i].Image
                                };

                                if (received_list[i].Children != null)
                                {
                                    ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received_list[i].Children);
                                    if (received_children.Count > 0)
                                    {
                                        for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                        {
                                            Categories_children models_chi = received_children[i_chil];

                                            await _connection.InsertAsync(models_chi);
                                        }
                                    }
                                }

                                await _connection.InsertAsync(s);
                            }

                        }

                        // The tree is rebuilt from the local tables, not from the download, so the
                        // panel also shows stored data when nothing was rewritten.
                        var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;

                        for (int i = 0; i < main_categories.Count; i++)
                        {
                            // The parent id is concatenated into the SQL, and each top-level
                            // category triggers its own blocking query.
                            List<Categories_children> children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=" + main_categories[i].Id).Result;


                            for (int j = 0; j < children_list.Count; j++)
                            {
                                if ((Convert.ToInt32(main_categories[i].Id)) == (Convert.ToInt32(children_list[j].Parent_id)))
                                {
                                    // The whole child list is assigned once for each matching
                                    // child. With 3 children the same list is set 3 times, with
                                    // the same end result.
                                    main_categories[i].Children = children_list.ToList();


                                }

                            }
                        }


                        Categories_List_left.ItemsSource = main_categories;


                    }

                }
            }
        }



        /// <summary>
        /// The label's Text must hold a numeric category id, or Convert.ToInt32 throws. The panel
        /// is closed before navigating.
        /// </summary>
        public async void OnItemSelected_list(object Sender)
        {

            var label = (Xamarin.Forms.Label)Sender;
            Hide_category_panel();
            int goToPageId = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", goToPageId);

            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }

        /// <summary>
        /// Same steps as OnItemSelected_list, except that the category panel is not hidden first.
        /// </summary>
        async void Click_categories_list(object Sender)
        {
            int goToPageId = Convert.ToInt32(((Label)Sender).Text);
            Preferences.Set("children_id", goToPageId);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }



    }
}
