/*
 * Code-behind for the Settings page that sends registration and address-update forms to the
 * server's user.php and loads the category catalogue from categories.php. It also opens the
 * product list for a tapped category. Each network method runs only when CrossConnectivity reports
 * a connection and posts URL-encoded fields to a path under the "link_main" preference. Categories
 * are cached in the local SQLite tables Categories and Categories_children, which feed the
 * Categories_List_left list. Category taps store the chosen id in the "children_id" preference
 * before navigating, so the product list reads it from there. Any exception inside a request block
 * ends that method silently, without an alert.
 */
using Plugin.Connectivity;
using Plugin.Toast;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vallaza.Models;


namespace Vallaza.ViewsPage
{
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Registers a user from the registration form values. On success it starts a login and
        /// refreshes the account view, then slides the registration overlay away. With no
        /// connection it does nothing.
        /// </summary>
        public async void Async_Registration(string login, string pass, string email, string Name_reg)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var database = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    // The phone is copied before the Remove calls, so the server receives the
                    // value exactly as entered. The Remove calls need login to have at least 14
                    // characters; a shorter string throws, and the catch ends registration with no
                    // alert.
                    string phone = login.ToString();
                    login = login.Remove(13, 1);
                    login = login.Remove(10, 1);
                    login = login.Remove(6, 1);
                    login = login.Remove(2, 1);

                    var avt = Preferences.Get("avtorization", "1");

                    // An empty "link_main" preference leaves a relative string here, so the Uri
                    // constructor throws and the catch swallows it.
                    Uri serviceUri = new Uri(Preferences.Get("link_main", "") + "/application_v2/user.php");
                    HttpClient client = new HttpClient();
                    var content = new FormUrlEncodedContent(new[]
                    {

                            new KeyValuePair<string,string>("K_E_Y","YOUR_API_KEY"),
                            new KeyValuePair<string,string>("base_id",Preferences.Get("FirebaseInstanceId","0")),
                            new KeyValuePair<string,string>("phone",phone),
                            new KeyValuePair<string,string>("password",pass),
                            new KeyValuePair<string,string>("name",Name_reg),
                            new KeyValuePair<string,string>("email",email),
                            new KeyValuePair<string,string>("object",  "register_user")

                });

                    var result = await client.PostAsync(serviceUri, content).ConfigureAwait(true);
                    var response = await result.Content.ReadAsStringAsync();

                    // A response equal to this fixed marker string is treated as no usable data,
                    // and the method shows nothing.
                    if (response.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        Auth_user serializer = Newtonsoft.Json.JsonConvert.DeserializeObject<Auth_user>(response.ToString());

                        // Registration counts as successful only when the server returns a
                        // positive Id and no Error. The returned User value is then kept as
                        // "user_id".
                        if (serializer.Id > 0 & serializer.Error == null)
                        {
                            Preferences.Set("user_id", serializer.User);

                            // Login uses the form's Phone_reg and Password_reg fields rather than
                            // the method's parameters. It is called without await, so the alert
                            // and the refresh run without waiting for it.
                            Async_Auorization(Phone_reg.Text, Password_reg.Text);

                            DisplayAlert("Регистрация", "Регистрация прошла удачно!", "Ок");

                            RefreshDataAccount();

                            // Moves the overlay upward until it sits fully above the screen, then
                            // hides it. For example, with Y = 100 the target Y is -(100 + 500) =
                            // -600.
                            await FilterOverlay_registered.TranslateTo(FilterOverlay_registered.X,(0 - (FilterOverlay_registered.Y + 500)));

                            FilterOverlay_registered.IsVisible = false;
                        }
                        else if (serializer.Error.ToString() == "Пользователь с таким телефоном или email уже зарегестрирован")
                        {
                            DisplayAlert("Регистрация", "Пользователь с таким телефоном или email уже зарегестрирован!", "Ок");
                        }
                        else
                        {
                             DisplayAlert("Регистрация", "Ошибка регистрации! Проверьте, данные!", "Ок");
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Sends a new delivery address for the given user id and phone with object "update_user".
        /// On success it writes the address locally and refreshes the account view.
        /// </summary>
        private async void Async_send_data(string id, string phone, string adres)
        {
           
            if (CrossConnectivity.Current.IsConnected)
            {
                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    var avt = Preferences.Get("avtorization", "1");
                    Uri serviceUri = new Uri(Preferences.Get("link_main", "") + "/application_v2/user.php");
                    HttpClient client = new HttpClient();

                    var content = new FormUrlEncodedContent(new[]
                    {
                
                        new KeyValuePair<string,string>("K_E_Y","YOUR_API_KEY"),
                        new KeyValuePair<string,string>("base_id", Preferences.Get("FirebaseInstanceId","0")),
                        new KeyValuePair<string,string>("phone", phone),
                        new KeyValuePair<string,string>("user", id),
                        new KeyValuePair<string,string>("adres", adres),
                        new KeyValuePair<string,string>("object", "update_user"),


                    });

                    var result = await client.PostAsync(serviceUri, content).ConfigureAwait(true);

                    var response = await result.Content.ReadAsStringAsync();

                    if (response.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        Auth_user serializer = Newtonsoft.Json.JsonConvert.DeserializeObject<Auth_user>(response.ToString());

                        // Success here depends only on Error being null; unlike registration, the
                        // Id is not checked.
                        if (serializer.Error == null)
                        {

                            // The statement has no WHERE clause, so Streets is set on every row in
                            // the account table.
                            await _connection.QueryAsync<Account>("update  account set  Streets=?", adres);

                            // The alert is awaited, so RefreshDataAccount runs only after the user
                            // dismisses it.
                            await DisplayAlert("Изминение данных", "Адрес успешно изменен", "OK");
                     
                            RefreshDataAccount();
                        }
                        else
                        {
                           await DisplayAlert("Изминение данных", "Ошибка изминения адреса", "OK");
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// A swipe gesture closes the category panel.
        /// </summary>
        private async void OnSwiped(object Sender, EventArgs e)
        {
            Hide_category_panel();
        }

        /// <summary>
        /// Downloads the category tree and syncs it into SQLite, then binds the stored top-level
        /// categories with their children to Categories_List_left.
        /// </summary>
        private async Task RefreshDataAsync_Categories_list()
        {
          if (CrossConnectivity.Current.IsConnected)
            {
                SQLiteAsyncConnection _connection = Xamarin.Forms.DependencyService.Get<App.ISQLiteConnector>().GetConnection();

                try
                {
                    var avt = Preferences.Get("avtorization", "1");
                    Uri serviceUri = new Uri(Preferences.Get("link_main", "") + "/application_v2/categories.php");
                    HttpClient client = new HttpClient();


                    // "key_m" carries the "avtorization" preference, which defaults to "1".
                    // "endatas" is always sent as "6".
                    var content = new FormUrlEncodedContent(new[]
                    {
                
                        new KeyValuePair<string,string>("K_E_Y","YOUR_API_KEY"),
                        new KeyValuePair<string,string>("key_m", avt),
                        new KeyValuePair<string,string>("endatas", "6"),
                       

                    });

                    var result = await client.PostAsync(serviceUri, content).ConfigureAwait(true);
                    var response = await result.Content.ReadAsStringAsync();

                    if (response.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var serializer = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Categories>>(response.ToString()).ToList();

                        ObservableCollection<Categories> received = new ObservableCollection<Categories>(serializer);



                        // The presence of "Count_Categories" marks that categories were saved
                        // before. In that case the tables are rebuilt only when the local row
                        // count differs from the server's. For example, 12 stored rows and 13
                        // received rows clears both tables and reinserts everything. Equal counts
                        // keep the cached rows untouched.
                        if (Preferences.ContainsKey("Count_Categories"))
                        {
                            if ((await _connection.QueryAsync<Categories>("SELECT * FROM Categories")).Count != received.Count)
                            {
                                Preferences.Set("Count_Categories", received.Count.ToString());

                                // Both tables are emptied before reinserting, so rows from the
                                // previous load do not stay alongside the new ones.
                                await _connection.DeleteAllAsync<Categories>();
                                await _connection.DeleteAllAsync<Categories_children>();



                                for (int i = 0; i < received.Count; i++)
                                {
                                    // Only these five fields are copied, so the Children list is
                                    // not part of the parent row. The children go into their own
                                    // table below.
                                    var ans_item = new Categories() {

                                        Id = received[i].Id,
                                        Parent_id= received[i].Parent_id,
                                        Name= received[i].Name,
                                        Url=received[i].Url,
                                        Image=received[i].Image
                                    };
                                   

                                    if (received[i].Children!= null)
                                    {
                                        var received_children = new ObservableCollection<Categories_children>(received[i].Children);

                                        if (received_children.Count > 0)
                                        {

                                            for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                            {
                                                var ans_item_chil = received_children[i_chil];


                                                // Children are inserted as received and before their
                                                // parent. The later query links them to the parent
                                                // through their parent_id.
                                                await _connection.InsertAsync(ans_item_chil);
                                            }
                                        }
                                    }


                                    await _connection.InsertAsync(ans_item);
                                }
                            }
                        }
                        else
                        {


                            // On the first load the tables are filled without clearing them first,
                            // and the count is stored so later loads take the comparison branch.
                            Preferences.Set("Count_Categories", received.Count.ToString());

                            for (int i = 0; i < received.Count; i++)
                            {
                                var ans_item = new Categories()
                                {

                                    Id = received[i].Id,
                                    Parent_id = received[i].Parent_id,
                                    Name = received[i].Name,
                                    Url = received[i].Url,
                                    Image = received[i].Image
                                };




                                if (received[i].Children != null)
                                {
                                    var received_children = new ObservableCollection<Categories_children>(received[i].Children);

                                    if (received_children.Count > 0)
                                    {
                                        for (int i_chil = 0; i_chil < received_children.Count; i_chil++)
                                        {
                                            var ans_item_chil = received_children[i_chil];
  
                                            await _connection.InsertAsync(ans_item_chil);
                                        }
                                    }
                                }

                                await _connection.InsertAsync(ans_item);
                            }
                        }

                        //вывод каталога
                        var main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;

                        for (int i = 0; i < main_categories.Count; i++)
                        {
                            // Loads the children whose parent_id equals this category's Id.
                            var children_list = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=" + main_categories[i].Id).Result;

                            for (int ii = 0; ii < children_list.Count; ii++)
                            {
                             

                                // Children is assigned only when at least one child row exists.
                                // Categories without children keep whatever the table returned for
                                // that member.
                                if (Convert.ToInt32(main_categories[i].Id) == Convert.ToInt32(children_list[ii].Parent_id))
                                {
                                    main_categories[i].Children = children_list.ToList();
                                }
                            }
                        }

                        
                        Categories_List_left.ItemsSource = main_categories;
                      
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The tapped label's Text holds the category id. It is parsed to an integer, stored as
        /// "children_id", and the product list page is opened. The category panel is hidden first.
        /// </summary>
        public async void OnItemSelected_list(object Sender)
        {
            Label label = (Label)Sender;

            Hide_category_panel();
            int item = Convert.ToInt32(label.Text);


            Preferences.Set("children_id", item);

            // The product list shows the category stored in children_id.
            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }

        /// <summary>
        /// Does the same as OnItemSelected_list but leaves the category panel as it is. The label
        /// text must be a numeric category id, because Convert.ToInt32 parses it.
        /// </summary>
        private async void Click_categories_list(object Sender)
        {
            Label label = (Label)Sender;

            int item = Convert.ToInt32(label.Text);


            Preferences.Set("children_id", item);

            await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
        }
    }


}
