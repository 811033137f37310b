/*
 * Mirrors server data into the local SQLite store and runs the account, payment, order,
 * delivery-cost and basket requests the app makes. Most server methods follow one path: return at
 * once unless the device reports a connection, build the address from the link_main preference,
 * POST a form-encoded body, parse the JSON reply with Json.NET and rewrite the matching table
 * through the connection from the ISQLiteConnector dependency service. Preferences carry the
 * shared state: avtorization is sent as key_m, Count_* keys hold the last received list sizes,
 * check_loader is 1 while the product or product-category sync runs, and the *_Payment keys report
 * payment results to other code. Nearly every method swallows exceptions, so a failure ends it
 * silently and keeps whatever it had already written. Async_Auorization_refresh calls
 * Refresh_firebase_id after it updates the account, and Enabled reads remote switches and version
 * numbers from Firebase.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Vallaza.Models
{
    /// <summary>
    /// Holds no instance state: all methods are static, and the nested classes are only the shapes
    /// of Firebase replies.
    /// </summary>
    public class InternetConnectGetPost : ContentPage
    {
        /// <summary>
        /// Empty; the static methods below need no instance.
        /// </summary>
        public InternetConnectGetPost()
        {
        }
        // <summary>
        // Get Categories product
        // </summary>
        public static async Task RefreshDataAsync_Categories()
        {
            // Replaces the Categories and Categories_children tables with the server's list.
            // Offline, it returns without touching the tables or Count_Categories. Both branches
            // below give the same end state and differ only in whether the counter is set before
            // or after the deletes. Example: 3 categories with 2 children each leave
            // Count_Categories "3", 3 Categories rows and 6 Categories_children rows.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try, so anything thrown while getting the connection is not
                // swallowed and faults the returned task.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Falls back to "1" when no avtorization value has been stored; the value is
                    // posted as key_m.
                    var key = Preferences.Get("avtorization", "1");
                    // The base address comes from link_main; with the empty default, only the path
                    // is left.
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/categories.php");
                    var client = new HttpClient();
                    // The same three fields open most catalogue requests here; the endatas value
                    // and the object field change per method.
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "6"),
                                 new KeyValuePair<string, string>("key_m", key),
                             });
                    // ConfigureAwait(true) resumes on the captured context, so the database and
                    // Preferences calls that follow run back on the caller's context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to this fixed marker string is treated as "no data": nothing
                    // is parsed and the tables and counter stay as they were. Any other reply must
                    // be a JSON array, or parsing throws into the empty catch.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Parsing happens before any delete, so an unparsable reply or a JSON null
                        // (ToList throws on it) never empties the tables.
                        var received_list = JsonConvert.DeserializeObject<List<Categories>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Categories>(received_list);
                        // The key is absent only before the first successful sync, since both
                        // branches set it.
                        if (Preferences.ContainsKey("Count_Categories"))
                        {
                            // The counter is written before the rows, so if an insert throws
                            // midway it reports the server's count while the tables hold fewer
                            // rows.
                            Preferences.Set("Count_Categories", received.Count.ToString());
                            // Both tables are cleared so rows from an earlier sync, including
                            // categories the server has dropped, don't remain.
                            await _connection.DeleteAllAsync<Categories>();
                            await _connection.DeleteAllAsync<Categories_children>();
                            for (int i = 0; i < received.Count; i++)
                            {
                                // Only five scalar fields are copied onto the stored row; the
                                // children go to their own table instead of the row.
                                var ans_item = new Categories
                                {
                                    Id = received[i].Id,
                                    Parent_id = received[i].Parent_id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image,
                                };

                                // A category whose Children is null adds no child rows.
                                if (received[i].Children != null)
                                {
                                    var received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                    if (received_children.Count > 0)
                                        for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                        {
                                            // Child objects are stored exactly as Json.NET built
                                            // them, without copying fields.
                                            var ans_item_chil = received_children[i_chil];
                                            await _connection.InsertAsync(ans_item_chil);
                                        }
                                }
                                // The parent is inserted after its children; if a child insert
                                // throws, this parent and all later categories are skipped.
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                        else
                        {
                            // First-sync path: the deletes run before the counter is set, and the
                            // result equals the branch above.
                            await _connection.DeleteAllAsync<Categories>();
                            await _connection.DeleteAllAsync<Categories_children>();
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

                                // Null Children skip child inserts, as in the branch above.
                                if (received[i].Children != null)
                                {
                                    var received_children = new ObservableCollection<Categories_children>(received[i].Children);
                                    if (received_children.Count > 0)
                                        for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                        {
                                            var ans_item_chil = received_children[i_chil];
                                            await _connection.InsertAsync(ans_item_chil);
                                        }
                                }
                                // Inserted after its children, as in the branch above.
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        // <summary>
        // Get events (stock)
        // </summary>
        public static async Task RefreshDataAsync_Ivent()
        {
            // Syncs the Ivent table from pages.php with object "stock". Offline, it returns at
            // once. When Count_Ivent exists, the table is replaced; when it does not, the received
            // rows are added to whatever the table already holds.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Outside the try, as in the category sync.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Defaults to "1" when unset; posted as key_m.
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/pages.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                            new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                            new KeyValuePair<string, string>("endatas", "6"),
                            new KeyValuePair<string, string>("key_m", key),
                            new KeyValuePair<string, string>("object", "stock"),
                        });
                    // Resumes on the captured context, like the other requests here.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves the table and counter
                    // unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // A JSON null or a non-array reply throws before any delete, and the catch
                        // swallows it.
                        var received_list = JsonConvert.DeserializeObject<List<Ivent>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Ivent>(received_list);
                        if (Preferences.ContainsKey("Count_Ivent"))
                        {
                            // Set before the rows are written, so a failed insert leaves the
                            // counter above the row count.
                            Preferences.Set("Count_Ivent", received.Count.ToString());
                            // Clears earlier events so dropped ones disappear.
                            await _connection.DeleteAllAsync<Ivent>();
                            for (int i = 0; i < received.Count; i++)
                            {
                                // Four fields are copied from each parsed event into a fresh row.
                                var ans_item = new Ivent
                                {
                                    Id = received[i].Id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image,
                                };
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                        else
                        {
                            // No DeleteAllAsync here: on the first sync, rows already in the Ivent
                            // table stay and the received ones are appended. Example: 2 stored
                            // rows plus 3 received gives 5 rows and Count_Ivent "3".
                            Preferences.Set("Count_Ivent", received.Count.ToString());
                            for (int i = 0; i < received.Count; i++)
                            {
                                var ans_item = new Ivent
                                {
                                    Id = received[i].Id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image,
                                };
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        // <summary>
        /// Аутентификация через API
        /// </summary>
        public static async Task Async_Auorization_refresh(string login, string pass)
        {
            // The account page awaits this; the other callers go on at its first await. Every
            // exception is caught inside, so none reaches the caller.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try, so a throw here is not swallowed by the catches below.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");

                    Uri url = new Uri(Preferences.Get("link_main", "") + "/application_v2/user.php");
                    HttpClient client = new HttpClient();
                    // Sends the login and password with the FirebaseInstanceId preference as
                    // base_id ("0" when unset); unlike the catalogue requests, no key_m is posted.
                    FormUrlEncodedContent datas = new FormUrlEncodedContent(new[]
                                {
                                    new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                    new KeyValuePair<string, string>("endatas", "6"),
                                    new KeyValuePair<string, string>("base_id", Preferences.Get("FirebaseInstanceId", "0")),
                                    new KeyValuePair<string, string>("phone", login),
                                    new KeyValuePair<string, string>("password", pass),
                                    new KeyValuePair<string, string>("object", "login_user"),
                                });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves the account untouched.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Catches parse failures and null replies, and also a null Error in the
                        // else-if below.
                        try
                        {
                            var reply = JsonConvert.DeserializeObject<Auth_user>(response_string.ToString());

                            // The single & evaluates both sides. Only Id above 1 together with
                            // Enabled 1 counts as success. Example: Id 5, Enabled 1 updates the
                            // account; Id 1 or Enabled 0 falls through to the error check.
                            if ((reply.Id > 1 & reply.Enabled == 1))
                            {

                                // Every account row is read only to learn whether one exists; with
                                // none, nothing is updated and Refresh_firebase_id is not called.
                                var accounts = await _connection.QueryAsync<Account>("select * from account");
                                if (accounts.Count > 0)
                                {
                                    // The statement has no WHERE, so every account row gets the
                                    // reply's Cash, Adres and Name. Result blocks until the update
                                    // finishes.
                                    var updated_account = _connection.ExecuteAsync("update  account " +
                                    "set Bals=?," +
                                    "Streets=?," +
                                    "Name=?", reply.Cash, reply.Adres, reply.Name).Result;
                                    // Runs only after the account update, so the Firebase user
                                    // record is refreshed just for a successful login with a
                                    // stored account.
                                    Refresh_firebase_id();
                                }
                            }
                            else if (reply.Error.ToString() == "Обновление в акаунт Ошибка логина или пароля")
                            {
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        // <summary>
        // Получаем баннеры
        // </summary>
        public static async Task RefreshDataAsync_Baners()
        {
            // Syncs the Baners table from pages.php with object "banera", in the same way as the
            // Ivent sync. When Count_Baners is absent, the received banners are appended to any
            // existing rows instead of replacing them.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Outside the try, as in the other syncs.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Defaults to "1"; posted as key_m.
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/pages.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "6"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "banera"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves banners and counter
                    // unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Parsing comes before the delete, so a bad reply keeps the old banners.
                        var received_list = JsonConvert.DeserializeObject<List<Baners>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Baners>(received_list);
                        if (Preferences.ContainsKey("Count_Baners"))
                        {
                            // Written before the inserts, so a mid-loop failure leaves the counter
                            // ahead of the table.
                            Preferences.Set("Count_Baners", received.Count.ToString());
                            await _connection.DeleteAllAsync<Baners>();
                            for (int i = 0; i < received.Count; i++)
                            {
                                // Copies six fields, including Position and Header, from each
                                // parsed banner into a fresh row.
                                var ans_item = new Baners
                                {
                                    Id = received[i].Id,
                                    Filename = received[i].Filename,
                                    Position = received[i].Position,
                                    Url = received[i].Url,
                                    Text = received[i].Text,
                                    Header = received[i].Header,
                                };
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                        else
                        {
                            // First-sync path: no delete, so existing Baners rows are kept and the
                            // new ones are added after them.
                            Preferences.Set("Count_Baners", received.Count.ToString());
                            for (int i = 0; i < received.Count; i++)
                            {
                                var ans_item = new Baners
                                {
                                    Id = received[i].Id,
                                    Filename = received[i].Filename,
                                    Position = received[i].Position,
                                    Url = received[i].Url,
                                    Text = received[i].Text,
                                    Header = received[i].Header,
                                };
                                await _connection.InsertAsync(ans_item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        // <summary>
        // Get list product
        // </summary>
        public static async void RefreshDataAsync_Product()
        {
            // Returns void, so callers cannot await it; check_loader is the signal that a product
            // sync is running. It is set to 1 here and back to 0 at the end, even when the method
            // is offline or the sync fails inside the try.
            Preferences.Set("check_loader", 1);
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Defaults to "1"; posted as key_m.
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/product.php");
                    var client = new HttpClient();
                    // Posts to product.php with endatas "1"; the same endpoint returns product
                    // categories when endatas is "0".
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "1"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "banera"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves the product tables as they
                    // were.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // With no ToList here, a JSON null reaches the ObservableCollection
                        // constructor, which throws before the deletes, and the catch swallows it.
                        var received_list = JsonConvert.DeserializeObject<List<Product>>(response_string.ToString());
                        var received = new ObservableCollection<Product>(received_list);
                        // There is no first-sync branch: every successful reply replaces all three
                        // tables, and the counter is set before the rows are written.
                        Preferences.Set("Count_product", received.Count.ToString());
                        // Product, Images and Variants are cleared together so images and variants
                        // of removed products don't remain.
                        await _connection.DeleteAllAsync<Product>();
                        await _connection.DeleteAllAsync<Images>();
                        await _connection.DeleteAllAsync<Variants>();
                        for (int i = 0; i < received.Count; i++)
                        {
                            // Fifteen scalar fields are copied onto the stored product; its Images
                            // and Variants lists are written to their own tables below.
                            var ans_item = new Product
                            {
                                Id = received[i].Id,
                                Url = received[i].Url,
                                Annotation = received[i].Annotation,
                                Position = received[i].Position,
                                Created_new = received[i].Created_new,
                                Var_width = received[i].Var_width,
                                Product_day = received[i].Product_day,
                                Visible = received[i].Visible,
                                Featured = received[i].Featured,
                                Meta_title = received[i].Meta_title,
                                Cash = received[i].Cash,
                                Body = received[i].Body,
                                Meta_keywords = received[i].Meta_keywords,
                                Meta_description = received[i].Meta_description,
                                Konstruct_max = received[i].Konstruct_max,
                            };
                            // A product with null Images adds no image rows; the image objects are
                            // inserted as parsed.
                            if (received[i].Images != null)
                            {
                                var received_images = new ObservableCollection<Images>(received[i].Images);
                                if (received_images.Count > 0)
                                    for (int i_1 = 0; i_1 < received_images.Count; i_1++)
                                    {
                                        var ans_item_images = received_images[i_1];
                                        await _connection.InsertAsync(ans_item_images);
                                    }
                            }
                            // Variants are inserted as parsed, one row each, for products whose
                            // Variants list is not null.
                            if (received[i].Variants != null)
                            {
                                var received_variants = new ObservableCollection<Variants>(received[i].Variants);
                                for (int i_1 = 0; i_1 < received_variants.Count; i_1++)
                                {
                                    var ans_item_variants = received_variants[i_1];
                                    var stored_variants = _connection.QueryAsync<Variants>("SELECT  * FROM Variants " +
                                    "").Result;
                                    await _connection.InsertAsync(ans_item_variants);
                                }
                            }
                            // The product row is written after its images and variants; a throw in
                            // either loop skips it and every later product.
                            await _connection.InsertAsync(ans_item);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
            // Reached on every path except a throw from the connection lookup, because all other
            // failures are caught inside.
            Preferences.Set("check_loader", 0);
        }
        // <summary>
        // Get list Categories product
        // </summary>
        public static async Task RefreshDataAsyncCategoriesProduct()
        {
            // Syncs the CategoriesProduct table from product.php with endatas "0" and flags
            // check_loader while it runs. When Count_CategoriesProduct is absent, the received
            // rows are added to any already stored.
            Preferences.Set("check_loader", 1);
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Defaults to "1"; posted as key_m.
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/product.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "0"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "banera"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves table and counter unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Parsed before any delete, so a bad reply keeps the stored rows.
                        var received_list = JsonConvert.DeserializeObject<List<CategoriesProduct>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<CategoriesProduct>(received_list);
                        if (Preferences.ContainsKey("Count_CategoriesProduct"))
                        {
                            // Set before the table is rewritten.
                            Preferences.Set("Count_CategoriesProduct", received.Count.ToString());
                            await _connection.DeleteAllAsync<CategoriesProduct>();
                            // The parsed objects are stored as they are, in one call, with no
                            // field copying.
                            await _connection.InsertAllAsync(received);
                        }
                        else
                        {
                            // First-sync path: no delete, so existing rows stay and the received
                            // ones are added.
                            Preferences.Set("Count_CategoriesProduct", received.Count.ToString());
                            await _connection.InsertAllAsync(received);
                        }
                    }
                }
                catch (Exception)
                {
                   
                }
            }
            // Cleared once the sync ends, whether it was offline, finished or failed inside the
            // try.
            Preferences.Set("check_loader", 0);
        }
        // <summary>
        // Get Оплата
        // </summary>
        public static async Task step_payment(string order_no)
        {
            // Creates a payment for order_no on payment_orders.php and records it locally.
            // Offline, nothing runs and Return_post_Payment keeps its earlier value. There is no
            // marker-string check: every reply is parsed as a CheckOrders_Payment.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try, so a throw here does not set the error text.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    Uri url = new Uri(Preferences.Get("link_main", "") + "/application_v2/payment_orders.php");
                    HttpClient client = new HttpClient();
                    // Only key_sec and order_id are posted; no key_m is sent, although key is read
                    // above.
                    FormUrlEncodedContent datas = new FormUrlEncodedContent(new[]
                                {
                                    new KeyValuePair<string, string>("key_sec", "YOUR_PAYMENT_KEY"),
                                    new KeyValuePair<string, string>("order_id", order_no),

                                });
                    // Resumes on the captured context.
                    HttpResponseMessage response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A JSON null reply gives null here; reading Error then throws, and the catch
                    // sets the error text.
                    var reply = JsonConvert.DeserializeObject<CheckOrders_Payment>(response_string.ToString());
                    // A reply with no Error is taken as a created payment.
                    if (reply.Error == null)
                    {
                        // The confirmation and return addresses are left in Preferences for other
                        // code to open.
                        Preferences.Set("Confirmation_url_Payment", reply.Confirmation_url);
                        Preferences.Set("Return_url_Payment", reply.Return_url);
                        // The local record starts as pending with the "awaiting payment" text;
                        // Check_orders_status cancels pending rows and Check_payment overwrites
                        // the status.
                        Payment ans_item = new Payment
                        {
                            Id = reply.Id,
                            Order_id = order_no,
                            Status = "pending",
                            Status_text = "Ждет оплаты",
                        };
                        await _connection.InsertAsync(ans_item);
                        // Stored first because the order update below reads the order number back
                        // from this key.
                        Preferences.Set("Return_order_no_Payment", order_no);
                        Preferences.Set("Return_post_Payment", "Платеж создан");
                        // The key was just set, so the "1" default never applies and the row whose
                        // order_id equals order_no gets the in-progress payment status. Result
                        // blocks until the update runs.
                        var updated = _connection.QueryAsync<Orders>("update  orders " +
                        "set  Status_payment='В обработке' " +
                        "where order_id=?", Preferences.Get("Return_order_no_Payment", "1")).Result;
                    }
                    else
                    {
                        // The server returned an Error, so no payment row is stored and only the
                        // error text is set.
                        Preferences.Set("Return_post_Payment", "Ошибка платежа");
                    }
                }
                catch (Exception)
                {
                    // Network failures, unparsable replies and failed inserts all report the same
                    // payment error text.
                    Preferences.Set("Return_post_Payment", "Ошибка платежа");
                }
            }
        }
        // <summary>
        // Get order status
        // </summary>
        public static async Task Check_orders_status(string order_no)
        {
            // Reads one order's status from order.php with object check_order and copies it into
            // the local orders table. When the order is paid, its pending payment rows are also
            // marked canceled. Offline or on any error, nothing changes.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    // Defaults to "1"; posted as key_m along with the order id.
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/order.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "0"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("order_id", order_no),
                                 new KeyValuePair<string, string>("object", "check_order"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves orders and payments
                    // unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // The reply must be a JSON array even though only its first element is
                        // used.
                        var received_list = JsonConvert.DeserializeObject<List<Vallaza.Models.CheckOrders>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<CheckOrders>(received_list);
                        // Default text when the order is not paid.
                        var payment_status = "Ждет оплаты";
                        // An empty array makes received[0] throw, and the catch swallows it, so
                        // nothing is updated. Only the exact string "1" counts as paid.
                        if (received[0].paid=="1")
                        {
                            payment_status = "Оплачен";
                            // Pending payments are matched by the order id from the reply, not by
                            // the order_no argument. Status 'pending' is the value step_payment
                            // stores.
                            var canceled_payments = _connection.QueryAsync<Payment>("update payment set status='canceled' where Status='pending'  and  order_id = ?", received[0].Id.ToString()).Result;

                        }
                        // Writes the server's status name and the payment text. Example: paid "1"
                        // gives Status_payment "paid" and cancels pending payments; any other paid
                        // value gives the awaiting-payment text.
                        var updated_orders = _connection.QueryAsync<Orders>("update  orders " +
                        "set Status=?," +
                        "Status_payment=? "+
                        "where order_id=?", received[0].Status_name, payment_status, received[0].Id.ToString()).Result;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        // <summary>
        // Оплата
        // </summary>
        public static async Task Check_payment(string order_no,string pay_id)
        {
            // Asks payment_check.php for the state of payment pay_id and copies it onto the local
            // payment row, and onto the order once it is paid. Offline, nothing is changed.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    Uri url = new Uri(Preferences.Get("link_main", "") + "/application_v2/payment_check.php");
                    HttpClient client = new HttpClient();
                    // Posts key_sec, order_id and pay_id; no key_m is sent.
                    FormUrlEncodedContent datas = new FormUrlEncodedContent(new[]
                                {
                                    new KeyValuePair<string, string>("key_sec", "YOUR_PAYMENT_KEY"),
                                    new KeyValuePair<string, string>("order_id", order_no),
                                    new KeyValuePair<string, string>("pay_id", pay_id),
                                });
                    // Resumes on the captured context.
                    HttpResponseMessage response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // There is no marker check here; a JSON null reply makes the Error test throw
                    // into the empty catch.
                    var reply = JsonConvert.DeserializeObject<CheckOrders_Payment>(response_string.ToString());
                    if (reply.Error == null)
                    {
                        // The order row changes only when the status text equals the paid text
                        // exactly; other states update only the payment row.
                        if (reply.Status_text=="Оплачен")
                        {
                            var updated_orders = _connection.QueryAsync<Orders>("update  orders " +
                            "set  Status_payment=? " +
                            "where order_id=?", reply.Status_text, order_no).Result;
                        }
                        // The payment row with id pay_id takes whatever status and text the server
                        // sent.
                        var updated = _connection.QueryAsync<Payment>("update  payment " +
                        "set  Status=?," +
                        "Status_text=? " +
                        "where id=?", reply.Status, reply.Status_text, pay_id).Result;
                    }
                    else
                    {
                        // Only an Error reply sets this text; exceptions leave Return_post_Payment
                        // unchanged.
                        Preferences.Set("Return_post_Payment", "Ошибка проверки платежа");
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Syncs the Type_payment table from payment.php in the catalogue pattern. Offline or on
        /// any error, the table is unchanged. When Count_Type_payment is absent, the received rows
        /// are appended rather than replacing the stored ones.
        /// </summary>
        public static async Task RefreshDataAsyncPayment()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/payment.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "0"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "banera"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves the table unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Parsed before any delete, so a bad reply keeps the stored payment types.
                        var received_list = JsonConvert.DeserializeObject<List<Type_payment>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Type_payment>(received_list);
                        if (Preferences.ContainsKey("Count_Type_payment"))
                        {
                            // Set before the table is rewritten.
                            Preferences.Set("Count_Type_payment", received.Count.ToString());
                            await _connection.DeleteAllAsync<Type_payment>();
                            await _connection.InsertAllAsync(received);
                        }
                        else
                        {
                            // First-sync path: no delete, so any rows already present remain.
                            Preferences.Set("Count_Type_payment", received.Count.ToString());
                            await _connection.InsertAllAsync(received);
                        }
                    }
                }
                catch (Exception)
                {
                   
                }
            }
        }
        // <summary>
        // Get type delivery
        // </summary>
        public static async Task RefreshDataAsyncDelivery()
        {
            // Syncs the Type_Delivery table from delivery.php. Each row gets a display label
            // before it is stored. When Count_Type_Delivery is absent, the rows are added without
            // clearing the table.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/delivery.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "0"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "banera"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves delivery types unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var received_list = JsonConvert.DeserializeObject<List<Type_Delivery>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Type_Delivery>(received_list);
                        // NamePrice is built here for both branches: it has no DataMember, so the
                        // reply never fills it.
                        for (int ii = 0; ii < received.Count; ii++)
                        {
                            // Example: Name "Courier" with Price 300 gives "Courier(300 руб.)",
                            // with no space before the parenthesis.
                            received[ii].NamePrice = received[ii].Name + "(" + received[ii].Price.ToString() + " руб.)";
                        }
                        if (Preferences.ContainsKey("Count_Type_Delivery"))
                        {
                            // Set before the table is rewritten.
                            Preferences.Set("Count_Type_Delivery", received.Count.ToString());
                            await _connection.DeleteAllAsync<Type_Delivery>();
                            await _connection.InsertAllAsync(received);
                        }
                        else
                        {
                            // First-sync path: existing rows are kept and the new ones are added.
                            Preferences.Set("Count_Type_Delivery", received.Count.ToString());
                            await _connection.InsertAllAsync(received);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        // <summary>
        // Get type contact
        // </summary>
        public static async Task RefreshDataAsyncContact()
        {
            // Syncs the Type_contact table from pages.php with object "pages". When
            // Count_Type_Contact is absent, the received rows are added to any already stored.
            if (CrossConnectivity.Current.IsConnected)
            {
                // Obtained outside the try.
                var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    var url = new Uri(Preferences.Get("link_main", "") + "/application_v2/pages.php");
                    var client = new HttpClient();
                    var datas = new FormUrlEncodedContent(new[]
                                {
                                 new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
                                 new KeyValuePair<string, string>("endatas", "0"),
                                 new KeyValuePair<string, string>("key_m", key),
                                 new KeyValuePair<string, string>("object", "pages"),
                             });
                    // Resumes on the captured context.
                    var response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // A reply equal to the fixed marker string leaves contacts unchanged.
                    if (response_string.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        // Parsed before any delete, so a bad reply keeps the stored rows.
                        var received_list = JsonConvert.DeserializeObject<List<Type_contact>>(response_string.ToString()).ToList();
                        var received = new ObservableCollection<Type_contact>(received_list);
                        if (Preferences.ContainsKey("Count_Type_Contact"))
                        {
                            // Set before the table is rewritten.
                            Preferences.Set("Count_Type_Contact", received.Count.ToString());
                            await _connection.DeleteAllAsync<Type_contact>();
                            await _connection.InsertAllAsync(received);
                        }
                        else
                        {
                            // First-sync path: no delete, so earlier rows stay.
                            Preferences.Set("Count_Type_Contact", received.Count.ToString());
                            await _connection.InsertAllAsync(received);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        /// <summary>
        /// Asks main.php for the delivery price of the given items and delivery type. Returns 0
        /// when offline, when the reply carries an Error, or when anything fails, so 0 also stands
        /// for "unknown". Unlike the other requests, it needs no database connection.
        /// </summary>
        public static async Task<float> Check_Cost_Delivery(string items, string type_delivery)
        {
            float Check_Costs_Delivery = 0;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var key = Preferences.Get("avtorization", "1");
                    // The avtorization key is read but not posted; this request sends key_sec
                    // instead.
                    Uri url = new Uri(Preferences.Get("link_main", "") + "/application_v2/main.php");
                    HttpClient client = new HttpClient();
                    FormUrlEncodedContent datas = new FormUrlEncodedContent(new[]
                                {
                                    new KeyValuePair<string, string>("key_sec", "YOUR_PAYMENT_KEY"),
                                    new KeyValuePair<string, string>("object", "chek_delivery"),
                                    new KeyValuePair<string, string>("item", items),
                                    new KeyValuePair<string, string>("type_delivery", type_delivery)
                                });
                    // Resumes on the captured context.
                    HttpResponseMessage response = await client.PostAsync(url, datas).ConfigureAwait(true);
                    var response_string = await response.Content.ReadAsStringAsync();
                    // The reply is parsed as the Check_Cost_Delivery reply type, not by this
                    // method.
                    var reply = JsonConvert.DeserializeObject<Check_Cost_Delivery>(response_string.ToString());
                    if (reply.Error == null)
                    {
                        try
                        {
                            // float.Parse uses the current culture. Example: "250.50" parses to
                            // 250.5 where the decimal separator is a dot.
                            Check_Costs_Delivery = float.Parse(reply.Delivery_price);
                        }
                        catch
                        {
                            // Retry for cultures with a comma separator: "250.50" becomes "250,50"
                            // and parses to 250.5. If this parse also throws, or Delivery_price is
                            // null, the outer catch returns 0.
                            Check_Costs_Delivery = float.Parse(reply.Delivery_price.Replace(".", ","));
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // Still 0 unless a parse above succeeded.
            return Check_Costs_Delivery;

        }
        // <summary>
        // Добавление в корзину
        // </summary>
        public static async Task<int> product_add_basket(string ID)
        {
            // Works only on the local database, with no connectivity check. ID is a variant id,
            // and the method returns 1 on both paths.
            var _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            // One basket row per variant: the variants column holds the variant id.
            var received = await _connection.QueryAsync<Basket>("SELECT * FROM basket  where  variants=?", ID);

            if (received.Count > 0)
            {
                // Adds one to the existing row's count and refreshes date_add, written as
                // DateTime.Now in the current culture's format. QueryAsync is used to run the
                // UPDATE, and its result list is ignored.
                await _connection.QueryAsync<Basket>("update  basket  " +
                "set count=count+1," +
                "date_add=? " +
                "where variants= ?", DateTime.Now.ToString(), ID);
                // Marks the product that owns this variant with add_basket '1', found through the
                // variants table.
                var updated = await _connection.QueryAsync<Product>("update  product  set add_basket='1' where id in (select product_id from variants where id=?)", ID);
                return 1;
            }
            else
            {
                // Copies from the variant row, in column order: product_id, count 1, the date, an
                // empty string, and the variant id. This depends on the basket table's column
                // order. If no variant has this id, nothing is inserted, yet 1 is still returned.
                await _connection.QueryAsync<Basket>("insert into  basket " +
                  "select product_id,1,?,'',id from variants " +
                  " where id=?", DateTime.Now.ToString(), ID);
                // Same product flag as in the branch above.
                var updated = await _connection.QueryAsync<Product>("update  product  set add_basket='1' where id in (select product_id from variants where id=?)", ID);
                return 1;
            }
        }
        /// <summary>
        /// Reads the remote enable switch and the latest version numbers from Firebase into
        /// Preferences. A switch value of "2" closes the app. Any failure, including a missing
        /// node, ends the method silently and skips the reads after it.
        /// </summary>
        public static async Task Enabled()
        {
            // A new client is created on each call, with a fixed auth token factory.
            var firebase = new Firebase.Database.FirebaseClient
               (
                       "https://delivery-db.example/",
                       new Firebase.Database.FirebaseOptions
                       {
                           AuthTokenAsyncFactory = () => Task.FromResult("YOUR_FIREBASE_AUTH_TOKEN")
                       });
            try
            {
                // Reads the enabled node once; it is not a subscription.
                var app_enabled = await firebase
                                .Child("Vallaza")
                                .Child("enabled")
                                .OnceSingleAsync<App_enabled>();
                // A missing node gives null here, and the property access throws into the catch,
                // so the version reads are skipped.
                Preferences.Set("app_enabled", app_enabled.values);
                // Reads back the value just stored, so "2" triggers the close.
                if (Preferences.Get("app_enabled", "0") == "2")
                {
                    // The ?. skips the call when no ICloseApplication implementation is
                    // registered; the version reads still run if the call returns.
                    DependencyService.Get<App.ICloseApplication>()?.closeApplication();
                }
                var version = await firebase
                                .Child("Vallaza")
                                .Child("version")
                                .OnceSingleAsync<Version>();
                // Any platform other than Android stores the iOS value.
                if (version != null)
                    if (Device.OS.ToString() == "Android")
                    {
                        Preferences.Set("app_version", version.Android);
                    }
                    else
                    {
                        Preferences.Set("app_version", version.iOS);
                    }
                // Version codes are integers in Firebase and are stored as strings in
                // app_version_code.
                var version_code = await firebase
                                .Child("Vallaza")
                                .Child("versioncode")
                                .OnceSingleAsync<Version_code>();
                // A missing versioncode node leaves the earlier app_version_code in place.
                if (version_code != null)
                    if (Device.OS.ToString() == "Android")
                    {
                        Preferences.Set("app_version_code", version_code.Android.ToString());
                    }
                    else
                    {
                        Preferences.Set("app_version_code", version_code.iOS.ToString());
                    }
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Shape of the enabled node; Enabled reads its values string.
        /// </summary>
        public class App_enabled
        {
            public string enabled { get; set; }
            public string values { get; set; }
        }
        /// <summary>
        /// Version strings per platform, stored in app_version.
        /// </summary>
        public class Version
        {
            public string Android { get; set; }
            public string iOS { get; set; }
        }
        /// <summary>
        /// Integer version codes per platform, stored in app_version_code as strings.
        /// </summary>
        public class Version_code
        {
            public int Android { get; set; }
            public int iOS { get; set; }
        }
        /// <summary>
        /// Writes the current user's activity, ids, platform and app version under Vallaza/users.
        /// The node key is Contact_info when set, otherwise FirebaseInstanceId, otherwise "0".
        /// </summary>
        public static void Refresh_firebase_id()
        {
            // id mirrors IsConnected: 1 online, 0 offline, and offline nothing is written.
            int id = 0;
            if (CrossConnectivity.Current.IsConnected)
            {
                id = 1;
            }
            else
            {
                id = 0;
            }
            if (id > 0)
            {
                try
                {
                    // A new client is created on each call, with a fixed auth token factory.
                    var firebase = new Firebase.Database.FirebaseClient
                                (
                                        "https://delivery-db.example/",
                                        new Firebase.Database.FirebaseOptions
                                        {
                                             AuthTokenAsyncFactory = () => Task.FromResult("YOUR_FIREBASE_AUTH_TOKEN")
                                        });
                    try
                    {
                        // None of the Firebase calls here are awaited: each is started, and the
                        // method returns without waiting. The catch blocks only see exceptions
                        // thrown while a call is being started, not failures of the reads or
                        // writes. This read's result is discarded.
                        firebase.Child("Vallaza")
                          .Child("users")
                          .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("account_id").OnceSingleAsync<object>() ;
                        // The timestamp is DateTime.Now formatted by the current culture and
                        // serialized as a JSON string.
                        firebase.Child("Vallaza")
                         .Child("users")
                         .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("date_active").PutAsync(JsonConvert.SerializeObject(DateTime.Now.ToString()));
                        // account_id always holds the FirebaseInstanceId, even when the node is
                        // keyed by Contact_info.
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("account_id").PutAsync(JsonConvert.SerializeObject(Preferences.Get("FirebaseInstanceId", "0")));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("contact").PutAsync(JsonConvert.SerializeObject(Preferences.Get("Contact_info", "0")));
                        // user_id is read as an int with default 0.
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("site_user_id").PutAsync(JsonConvert.SerializeObject(Preferences.Get("user_id", 0)));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("platform").PutAsync(JsonConvert.SerializeObject(Device.OS.ToString()));
                        // The Version resource is passed as it is, without JsonConvert
                        // serialization, unlike the other fields.
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("version_app").PutAsync(Application.Current.Resources["Version"]);
                        // The single & evaluates both sides. Once Contact_info exists and the
                        // instance id is real, the data is keyed by Contact_info, so the user
                        // record and the basket node stored under the instance id are deleted.
                        // Example: Contact_info set and id "abc" removes the users and basket
                        // entries under "abc".
                        if (Preferences.ContainsKey("Contact_info") & Preferences.Get("FirebaseInstanceId", "0") != "0")
                        {
                            firebase.Child("Vallaza")
                         .Child("users")
                         .Child(Preferences.Get("FirebaseInstanceId", "0")).DeleteAsync();
                            firebase.Child("Vallaza")
         .Child("basket")
         .Child(Preferences.Get("FirebaseInstanceId", "0")).DeleteAsync();
                        }
                    }
                    catch (Exception)
                    {
                        // Repeats the same writes when starting one of them threw, except the
                        // account_id read.
                        firebase.Child("Vallaza")
                         .Child("users")
                         .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("date_active").PutAsync(JsonConvert.SerializeObject(DateTime.Now.ToString()));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("account_id").PutAsync(JsonConvert.SerializeObject(Preferences.Get("FirebaseInstanceId", "0")));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("contact").PutAsync(JsonConvert.SerializeObject(Preferences.Get("Contact_info", "0")));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("site_user_id").PutAsync(JsonConvert.SerializeObject(Preferences.Get("user_id", 0)));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("platform").PutAsync(JsonConvert.SerializeObject(Device.OS.ToString()));
                        firebase.Child("Vallaza")
                                .Child("users")
                                .Child(Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"))).Child("version_app").PutAsync(Application.Current.Resources["Version"]);
                        // Unlike the try path, this removes only the old user node and keeps the
                        // basket node under the instance id.
                        if (Preferences.ContainsKey("Contact_info") & Preferences.Get("FirebaseInstanceId", "0") != "0")
                        {
                            firebase.Child("Vallaza")
                         .Child("users")
                         .Child(Preferences.Get("FirebaseInstanceId", "0")).DeleteAsync();
                        }

                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
