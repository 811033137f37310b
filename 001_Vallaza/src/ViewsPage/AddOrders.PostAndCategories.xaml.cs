/*
 * Places an order from the basket and keeps the category side menu in step with the server.
 * Post_ordersAsync turns the chosen payment and delivery names into local ids and posts the order
 * form to the server. When the server accepts the order, it saves the order and a copy of every
 * basket row to the local SQLite database. RefreshDataAsync_Categories_list downloads the category
 * tree, rewrites the local Categories and Categories_children tables when needed, then rebuilds
 * the tree from those tables for the side list. The other handlers update the bonus-checkbox
 * totals, hide the category panel, or open the product list for a tapped category id.
 */
namespace Vallaza.ViewsPage
{
    using Vallaza.Controls;
    using Newtonsoft.Json;
    using Plugin.Connectivity;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static Vallaza.App;
    using Vallaza.Models;

    public partial class AddOrders : ContentPage
    {
        #region Event handlers

        /// <summary>
        /// Returns the server's order id as text, or "Not orders" when offline, when the server
        /// replies "Not orders", or when any step inside the try blocks throws. The payment and
        /// delivery lookups run before the connectivity check, so they need a selected item in
        /// oplat_type and Delivery_type even when the device is offline.
        /// </summary>
        private async Task<string> Post_ordersAsync (string Name, string Contact, string Street, string Coments, string Col, string Sum, string items, string Bals,string cash_teck,int payments_actives)
        {
           
            // Stays as the initial text unless the server returns a non-empty reply. If it is
            // never replaced, Convert.ToInt32 on it throws in the inner try, so an empty reply
            // also ends in "Not orders".
            string IdOrd = "Не выдан";

            int connected;

            if (CrossConnectivity.Current.IsConnected == false)
            {
                connected = 0;
            }
            else
            {
                connected = 1;
            }

            // Maps the payment picker's visible name to a type_payment row. Payment[0] is read
            // inside the try below, so a name with no matching row leads to "Not orders" rather
            // than an uncaught error.
            List<Type_payment> Payment = (_connection.QueryAsync<Type_payment>("SELECT * FROM type_payment where name=?", oplat_type.Items[oplat_type.SelectedIndex])).Result;

            int pos = 0;
            // Delivery names may carry a parenthesised suffix that the type_delivery table does
            // not hold. For "Courier (free)", IndexOf gives 8 and the lookup uses "Courier " with
            // its trailing space. A "(" at index 0 is not stripped, because pos must be above 0.
            string curstring = Delivery_type.Items[Delivery_type.SelectedIndex];
            pos = curstring.IndexOf("(");
            string str = curstring;
            if (pos > 0)
                str = curstring.Substring(0, pos);
            List<Type_Delivery> Delivery = (_connection.QueryAsync<Type_Delivery>("SELECT * FROM type_delivery  where name=?", str)).Result;

            if (connected == 1)
            {
                // This local connection, taken from the DependencyService, serves all the writes
                // and the basket read below.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {

                    var endatas = Preferences.Get("avtorization", "1");
                    var url1 = new Uri(Preferences.Get("link_main", "") + "/application_v2/Add_orders.php");
                    var httpClient = new System.Net.Http.HttpClient();
                    // Sends ids rather than names for payment and delivery, taken from the first
                    // row of each lookup.
                    var postData = new System.Net.Http.FormUrlEncodedContent(
                    new[]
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
                    // Waits for the POST and reads the whole response body as the reply text.
                    var content = await (await httpClient.PostAsync(url1, postData).ConfigureAwait(true)).Content.ReadAsStringAsync();

                    // Saved as soon as any reply arrives, before the reply is checked, so the
                    // contact is kept even for a rejected order.
                    Preferences.Set("Contact_info", Contact);

                    if (content.ToString() != "Not orders")
                    {
                        if (content.ToString() != null && content.ToString() != "")
                        {
                            IdOrd = content.ToString();
                            // A non-"0" bonus amount means bonuses were spent on this order, so
                            // the local account balance is reset to 0.
                            if (Bals != "0") { _connection.QueryAsync<Account>("update  account set  bals=0"); }
                        }
                        try
                        {
                            Orders add_user_order = new Orders
                            {
                                Date_add = DateTime.Now.ToString(),
                                Payment = Payment[0].Id,
                                Delivery = Delivery[0].Id,
                                Comments = Coments,
                            };
                            // The stored total includes delivery. For example, Sum "450" with
                            // Check_Cost_Deliverys 150 gives Sum_payment 600.
                            add_user_order.Sum_payment = float.Parse(Sum)+ Check_Cost_Deliverys;
                            add_user_order.Count_product = Convert.ToInt32(Col);
                            add_user_order.Name = Name;
                            add_user_order.Streets = Street;
                            add_user_order.Contact = Contact;
                            add_user_order.Order_id =Convert.ToInt32(IdOrd);
                            add_user_order.Status = "Новый";
                            add_user_order.Status_payment = "Ждет оплаты";
                            // The server has already accepted the order at this point, but a parse
                            // or insert failure here still makes the method return "Not orders".
                            await _connection.InsertAsync(add_user_order);
                        }
                        catch (Exception)
                        {
                            return "Not orders";
                        }
                        // Joins each basket row to its product and chosen variant. The selected
                        // body column name is built by appending cash_price to product.body.
                        List<Basket_views> rows = (_connection.QueryAsync<Basket_views>("select basket.id_product,basket.count,basket.date_add,product.body"+ cash_price + ",basket.comment,basket.variants,product.meta_title,product.meta_description,variants.price from basket , product, variants where basket.id_product = product.id and variants.id = basket.variants")).Result;
                        // Copies each basket row into Order_products, linked by the server order
                        // id as text. The basket itself is left untouched here.
                        for (int i = 0; i < rows.Count; i++)
                        {
                            var ans_item = new Order_products();

                            ans_item.Variant_Id = rows[i].Variants;
                            ans_item.Id_product = rows[i].Id_product;
                            ans_item.Id_order = IdOrd;
                            ans_item.Comments = rows[i].Comment;
                            ans_item.Count = rows[i].Count;
                            ans_item.Date_add = DateTime.Now.ToString();
                            
                            await _connection.InsertAsync(ans_item);

                        }

                        // Success path: the caller gets the server-issued id.
                        return IdOrd;
                    }
                    else
                    {
                        return "Not orders";
                    }


                }
                catch (Exception)
                {
                    return "Not orders";
                }

            }
            else
            {
                return "Not orders";
            }
            
        }
        private void Check_bals_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (check_bals.IsChecked)
            {
                // Cash only becomes the full sum when the bonus balance covers it. With Sum_total
                // 500 and a balance of 800, Cash becomes 500 and the button shows 0 plus delivery.
                // Otherwise Cash keeps whatever value it already had. Non-numeric bonus text makes
                // Convert.ToInt32 throw.
                if (Sum_total <= Convert.ToInt32(bals_text.Text)) { Cash = Sum_total; }
                sendOrders.Text = "ОФОРМИТЬ ЗА " + Convert.ToString(Sum_total - Cash+Convert.ToDouble(Check_Cost_Deliverys)) + " руб.";
                // Paying with bonuses earns no new bonuses, while the unchecked branch shows
                // Cash_temp_total as the amount to be credited.
                next_bals.Text = "Вам будет начисленно 0 бонусных рублей";
            }
            else
            {
                sendOrders.Text = "ОФОРМИТЬ ЗА " + Convert.ToString(Sum_total + Convert.ToDouble(Check_Cost_Deliverys)) + " руб.";
                next_bals.Text = "Вам будет начисленно " + Cash_temp_total.ToString() + " бонусных рублей";
            }
        }
        private async void OnSwiped(object Sender, EventArgs e)
        {
            Hide_category_panel();
        }
        /// <summary>
        /// Does nothing while offline. Otherwise it may refresh the local category tables and then
        /// binds the side list from the database, so the list shows stored data even when nothing
        /// was rewritten.
        /// </summary>
        private async Task RefreshDataAsync_Categories_list()
        {
            int connected;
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
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                // Any network, JSON or database failure is swallowed, leaving the list and tables
                // as they were.
                try
                {
                    // The key_m value is appended at the download from the "avtorization"
                    // preference, which falls back to "1".
                    var url = Preferences.Get("link_main", "") + "/application/categories.php?K_E_Y=YOUR_API_KEY&endatas=6";
                    var endatas = Preferences.Get("avtorization", "1");
                    var client = new WebClient();
                    var content = await client.DownloadStringTaskAsync(new Uri(url + "&key_m=" + endatas));
                    // A reply equal to this fixed string is treated as no data, and nothing is
                    // changed or rebound.
                    if (content.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var received_list = JsonConvert.DeserializeObject<List<Categories>>(content.ToString()).ToList();

                        var received = new ObservableCollection<Categories>(received_list);
                        // The stored count tells a first load apart from later ones. On a first
                        // load, rows are inserted without clearing the tables.
                        if (Preferences.ContainsKey("Count_Categories"))
                        {

                            // Tables are rebuilt only when the number of stored categories differs
                            // from the number downloaded. With 12 stored and 12 received, the
                            // existing rows are kept even if their content changed.
                            if (((await _connection.QueryAsync<Categories>("SELECT * FROM Categories"))).Count != received.Count)
                            {
                                Preferences.Set("Count_Categories", received.Count.ToString());
                                // Both tables are emptied before reinserting, so children of
                                // removed categories do not linger.
                                await _connection.DeleteAllAsync<Categories>();
                                await _connection.DeleteAllAsync<Categories_children>();
                                for (int i = 0; i < received.Count; i++)
                                {
                                    var ans_item = new Categories
                                    {
                                        Id = received[i].Id,
                                        Parent_id = received[i].Parent_id,
                                        Name = received[i].Name,
                                        Url = received[i].Url,
                                        Image = received[i].Image,
                                    };
                                    if (received[i].Children != null)
                                    {
                                        var received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                        if (received_children.Count > 0)
                                        {
                                            for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                            {
                                                var ans_item_chil = new Categories_children();
                                                // The received child object itself is inserted; the
                                                // new instance made on the line above is replaced.
                                                ans_item_chil = received_children[i_chil];
                                                await _connection.InsertAsync(ans_item_chil);
                                            }
                                        }

                                    }
                                    await _connection.InsertAsync(ans_item);

                                }
                            }
                        }
                        else {
                            // Records the count so that the next run compares against it.
                            Preferences.Set("Count_Categories", received.Count.ToString());
                            for (int i = 0; i < received.Count; i++)
                            {
                                var ans_item = new Categories
                                {
                                    Id = received[i].Id,
                                    Parent_id = received[i].Parent_id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image,
                                };
                                if (received[i].Children != null)
                                {
                                    var received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                    if (received_children.Count > 0)
                                    {
                                        for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                        {
                                            var ans_item_chil = new Categories_children();
                                            ans_item_chil = received_children[i_chil];
                                            await _connection.InsertAsync(ans_item_chil);
                                        }
                                    }

                                }
                                await _connection.InsertAsync(ans_item);

                            }

                        }


                        // Reads back from the database, so the tree is built from stored rows
                        // rather than the download.
                        List<Categories> main_categories = (_connection.QueryAsync<Categories>("SELECT * FROM categories ")).Result;

                        for (int i = 0; i < main_categories.Count; i++)
                        {

                            // Fetches the children whose parent_id matches this category and
                            // attaches them as its Children list.
                            List<Categories_children> children_list = (_connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=" + main_categories[i].Id.ToString())).Result;
                            for (int ia = 0; ia < children_list.Count; ia++)
                            {
                                if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[ia].Parent_id))
                                {
                                    main_categories[i].Children = children_list.ToList<Categories_children>();
                                }


                            }
                        }

                        // The side list shows top-level categories carrying their attached
                        // children.
                        Categories_List_left.ItemsSource = main_categories;
                    }                    
                }
                catch (Exception)
                {
                    
                }
            }
        }
        private void CStreet_Focused(object sender, FocusEventArgs e)
        {
            // Requests focus on CStreet again whenever it reports focus.
            CStreet.Focus();
        }

        public async void OnItemSelected_list (object Sender)
        {
            // Sender must be a Label whose Text is a numeric category id. Otherwise the cast or
            // conversion throws inside this async void handler.
            Label label = (Label)Sender;
            Hide_category_panel();
            var ids_Catalogs = Convert.ToInt32(label.Text);
            Preferences.Set("children_id", ids_Catalogs);
            // The product list reads "children_id".
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        /// <summary>
        /// Does the same as OnItemSelected_list but leaves the category panel open.
        /// </summary>
        [Obsolete]
        private async void Click_categories_list(object Sender)
        {
            var ids_Catalogs = Convert.ToInt32(((Label)Sender).Text);
            Preferences.Set("children_id", ids_Catalogs);
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
        #endregion
    }
}
