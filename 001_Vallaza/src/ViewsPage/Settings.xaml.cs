/*
 * Drives the account settings page: sign-in, password reset, registration, logout, account
 * deletion and profile save, plus a bottom tab bar and a sliding category panel. Each time the
 * page appears it refreshes the server session when online, binds the list commands, reloads
 * categories and then redraws the account area from the local SQLite `account` table. Server calls
 * post form fields to `user.php` under the `link_main` base address and pick the action with the
 * `object` field. A successful sign-in writes the account row and stores the credentials in
 * Preferences and SecureStorage. Logout and deletion clear both, and `RefreshDataAccount` then
 * switches the view back to the sign-in block.
 */
using Vallaza.Models;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        [Obsolete]
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Shared SQLite connection, taken once in the constructor from the platform connector.
        /// `RefreshDataAccount` and `Exists` read and clear the account table through it.
        /// </summary>
        private readonly SQLiteAsyncConnection _connection;
        /// <summary>
        /// Raises PropertyChanged only when a different command is assigned, so bindings update
        /// just once per real change.
        /// </summary>
        public ICommand ShortPressCommandSelection { get { return _shortPressCommandSelection; } set { if (Equals(this._shortPressCommandSelection, value)) { return; } this._shortPressCommandSelection = value; OnPropertyChanged("ShortPressCommandSelection"); } }
        private ICommand _shortPressCommandSelection;

        public ICommand ShortPressCommandSelectionCategories { get { return _shortPressCommandSelectionCategories; } set { if (Equals(this._shortPressCommandSelectionCategories, value)) { return; } this._shortPressCommandSelectionCategories = value; OnPropertyChanged("ShortPressCommandSelectionCategories"); } }
        private ICommand _shortPressCommandSelectionCategories;
        /// <summary>
        /// Slides the category overlay 500 units off to the left over 200 ms, then makes it fully
        /// transparent so it stays hidden.
        /// </summary>
        public async Task Hide_category_panel()
        {
            await FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
        }
        readonly bool alive = false;
        public Settings()
        {
            // On iOS versions above 11, the home indicator is set to auto-hide on this page.
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceInfo.Version.Major > 11)
                {
                    this.On<iOS>().SetPrefersHomeIndicatorAutoHidden(true);
                }
            }

            InitializeComponent();
            // Swaps in a template built in code for the left category list. It must run after
            // `InitializeComponent`, which creates the list.
            Categories_List_left.ItemTemplate = CreateCategoryItemTemplate();
            // Starts the category overlay hidden, in the same off-screen position and opacity used
            // by `Hide_category_panel`. The animation is not awaited.
            FilterOverlay.TranslateTo(-500, 0, 200);
            FilterOverlay.Opacity = 0;
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            var tapHome = new TapGestureRecognizer();
            tapHome.Tapped += async (s, e) =>
            {
                stckHome.Opacity = 1;
                stckHome.BackgroundColor = Color.FromHex("11183c");
                // `Reset_tab_highlight` returns false, so the timer fires exactly once.
                Device.StartTimer(TimeSpan.FromSeconds(1), Reset_tab_highlight);
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0, 200);
            };
            stckHome.GestureRecognizers.Add(tapHome);

            var tapOrders = new TapGestureRecognizer();
            tapOrders.Tapped += (s, e) =>
            {
                // Each remaining tab navigates through the root page, passing the integer value of
                // its `MenuItemType` entry.
                RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
            };
            stckOrders.GestureRecognizers.Add(tapOrders);

            var tapIvents = new TapGestureRecognizer();
            tapIvents.Tapped += (s, e) =>
            {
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
        /// <summary>
        /// Restores the home tab's dimmed opacity and base colour. Its return value tells
        /// `Device.StartTimer` whether to repeat, and since `alive` is always false the timer stops
        /// after one tick.
        /// </summary>
        private bool Reset_tab_highlight()
        {
            stckHome.Opacity = 0.8;
            stckHome.BackgroundColor = Color.FromHex("1a224d");
            return alive;
        }


        /// <summary>
        /// Creates new command objects on each call. Because the setters compare references, every
        /// call raises a change notification for both bindings.
        /// </summary>
        private async Task Menu_item_command()
        {
            ShortPressCommandSelection = new Command(OnItemSelected_list);
            ShortPressCommandSelectionCategories = new Command(Click_categories_list);
        }


        /// <summary>
        /// Hides the category overlay whenever the page is left, so it is closed when the page is
        /// shown again.
        /// </summary>
        protected override async void OnDisappearing()
        {
            FilterOverlay.Opacity = 0;
            FilterOverlay.TranslateTo(-500, 0, 200);
        }
        protected override async void OnAppearing()
        {

            // When offline, only a toast is shown and the session refresh is skipped. The command,
            // category and account steps below still run.
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");

            }
            else
            {
                // Refreshes authorization with the stored login and password. When nothing is
                // stored, the defaults "11" are sent.
                await InternetConnectGetPost.Async_Auorization_refresh(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
            }
            // These three calls are not awaited, so they run without waiting for each other.
            Menu_item_command();
            RefreshDataAsync_Categories_list();
            RefreshDataAccount();
        }
        /// <summary>
        /// Chooses between the profile block and the sign-in block using only the first row of the
        /// account table. Any exception leaves both blocks as they were.
        /// </summary>
        private void RefreshDataAccount()
        {
            try
            {
                // `.Result` blocks until the query finishes.
                List<Account> accounts = _connection.QueryAsync<Account>("select * from account").Result;
                if (accounts.Count > 0)
                {
                    fio_text.Text = accounts[0].Name;
                    adres_text.Text = accounts[0].Streets;
                    telephone_text.Text = accounts[0].Contact;
                    email_text.Text = accounts[0].Emails;
                    Bals_text.Text = Convert.ToString(accounts[0].Bals);
                    gldiv.IsVisible = true;
                    login_div.IsVisible = false;
                }
                else
                {
                    login_div.IsVisible = true;
                    gldiv.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                return;
            }

        }
        private async void Called(object sender, EventArgs args)
        {

            // The 100 ms delays in the handlers let the button's press feedback show before work
            // starts.
            await Task.Delay(100);
            await Navigation.PushPopupAsync(new Models.called_view(), true);

        }
        /// <summary>
        /// Reformats the typed phone into the 16-character mask +7(XXX)XXX-XX-XX before signing in.
        /// `inserted` shifts each expected separator index left by the number of separators already
        /// added. For example, "+79991234567" gains "(" at i=2, ")" at i=5, "-" at i=8 and "-" at
        /// i=10, giving "+7(999)123-45-67". Input that already has the separators is copied
        /// unchanged.
        /// </summary>
        private async void Login_in_send(object sender, EventArgs args)
        {
            await Task.Delay(100);
            int inserted = 0;
            string phone = "";
            for (int i = 0; i < Login.Text.Length; i++)
            {
                if (i == 2 - inserted)
                {
                    if (Login.Text[i] != '(')
                    {

                        phone += "(";
                        inserted = inserted + 1;
                    }
                }
                if (i == 6 - inserted)
                {
                    if (Login.Text[i] != ')')
                    {

                        phone += ")";
                        inserted = inserted + 1;
                    }
                }
                if (i == 10 - inserted)
                {
                    if (Login.Text[i] != '-')
                    {

                        phone += "-";
                        inserted = inserted + 1;
                    }
                }
                if (i == 13 - inserted)
                {
                    if (Login.Text[i] != '-')
                    {

                        phone += "-";
                        inserted = inserted + 1;
                    }
                }
                // Caps the digits copied at 16 characters. Separators added above are not subject
                // to this cap.
                if (phone.Length < 16)
                {
                    phone += Login.Text[i].ToString();
                }
            }
            // This check reads the entry text as typed, not `phone`. The typed text must itself be
            // at least 16 characters and must not be the bare "+7(" prefix.
            if (Login.Text == "+7(" || Password.Text == "" || Login.Text.Length < 16)
            {
                DisplayAlert("Вход", "Не все поля заполненны! Проверьте, данные!", "Ок");

            }
            else
            {
                // Not awaited, so the handler returns before the server replies. Results are
                // reported through alerts.
                Async_Auorization(phone, Password.Text);
            }

        }
        private async void Registered(object sender, EventArgs args)
        {
            // Moves the registration overlay up by its Y plus 500 while hidden, then shows it and
            // animates it down to translation Y.
            await FilterOverlay_registered.TranslateTo(FilterOverlay_registered.X, 0 - (FilterOverlay_registered.Y + 500), 250);
            FilterOverlay_registered.IsVisible = true;
            await FilterOverlay_registered.TranslateTo(FilterOverlay_registered.X, 0 + (FilterOverlay_registered.Y + 0), 250);
        }
        private async void Send_reset_password(object sender, EventArgs args)
        {
            await Task.Delay(100);
            // An empty address also fails the length test. Anything shorter than 7 characters is
            // rejected before any request is made.
            if (email_reset.Text == "" || email_reset.Text.Length < 7)
            {
                DisplayAlert("Сброс пароля", "Введите адрес корректно!", "Ок");

            }
            else
            {
                Async_reset_password(email_reset.Text);
            }

        }
        /// <summary>
        /// Slides the reset overlay above the screen first and hides it only after the animation
        /// ends.
        /// </summary>
        private async void Logining_in_back_reset(object sender, EventArgs args)
        {
            await FilterOverlay_reset_password.TranslateTo(FilterOverlay_reset_password.X, 0 - (FilterOverlay_reset_password.Y + 500), 250);
            FilterOverlay_reset_password.IsVisible = false;

        }
        private async void Click_reset_passwors(object Sender, EventArgs e)
        {
            // Flashes the "reset password" label orange for 100 ms as tap feedback, while the
            // reset overlay slides in.
            Reset_password.TextColor = Color.Orange;
            await Task.Delay(100);
            FilterOverlay_reset_password.IsVisible = true;
            await FilterOverlay_reset_password.TranslateTo(FilterOverlay_reset_password.X, 0 + (FilterOverlay_reset_password.Y + 0), 250);
            Reset_password.TextColor = Color.Black;
        }
        private async void Registered_send(object sender, EventArgs args)
        {
            await Task.Delay(100);
            // Same completeness rules as sign-in. Here the raw phone text is passed on without
            // mask reformatting.
            if (Phone_reg.Text == "+7(" || Password_reg.Text == "" || Reg_mails.Text == "" || Name_reg.Text == "" || Phone_reg.Text.Length < 16)
            {
                DisplayAlert("Регистрация", "Не все поля заполненны! Проверьте, данные!", "Ок");

            }
            else
            {
                Async_Registration(Phone_reg.Text, Password_reg.Text, Reg_mails.Text, Name_reg.Text);
            }

        }
        private async void Logining_in(object sender, EventArgs args)
        {
            await FilterOverlay_registered.TranslateTo(FilterOverlay_registered.X, 0 - (FilterOverlay_registered.Y + 500), 250);
            FilterOverlay_registered.IsVisible = false;

        }
        private async void Click_menu_left(object Sender, EventArgs e)
        {
            await FilterOverlay_registered.TranslateTo(FilterOverlay_registered.X, 0 - (FilterOverlay_registered.Y + 500), 250);
            FilterOverlay_registered.IsVisible = false;

        }
        /// <summary>
        /// Logs out locally: it clears the account table and the stored login and password, then
        /// redraws, so the sign-in block appears.
        /// </summary>
        private async void Exists(object Sender, EventArgs e)
        {
            await Task.Delay(100);
            await _connection.QueryAsync<Account>("delete from account");
            Preferences.Remove("login");
            SecureStorage.Remove("pass");
            RefreshDataAccount();

        }
        private async void Delete_account(object Sender, EventArgs e)
        {
            await Task.Delay(100);
            bool answer = await DisplayAlert("Удаление аккаунта!", "Все данные ваших заказов будут удалены.Вы действительно хотите удалить аккаунт?", "Да", "Нет");
            // Only a confirmed "Да" starts deletion. Declining does nothing.
            if (answer == true)
            {
                DeleteAccounts();
            }

        }

        /// <summary>
        /// Gates deletion on connectivity and reads the stored credentials, using the same "11"
        /// fallbacks as `OnAppearing`.
        /// </summary>
        async void DeleteAccounts()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!");

            }
            else
            {
                Async_delete_accounts(Preferences.Get("login", "11"), await SecureStorage.GetAsync("pass") ?? "11");
            }


        }

        /// <summary>
        /// Sends a `delite_user` request carrying the credentials, user id, authorization key and
        /// device id. Local data is cleared only when the reply's `Sucess` text equals the server's
        /// exact success message. Any other text gets an error alert, and exceptions end the method
        /// silently.
        /// </summary>
        public async void Async_delete_accounts(string login, string pass)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                SQLiteAsyncConnection _connectionolder = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                   
                    string Avtorization = Preferences.Get("avtorization", "1");
                    var uri = new Uri($"{Preferences.Get("link_main", "")}/application_v2/user.php");
                    var content = new FormUrlEncodedContent(new[]
                  {
                    new KeyValuePair <string,string> ("K_E_Y","YOUR_API_KEY"),
                    new KeyValuePair <string,string> ("login",login),
                     new KeyValuePair <string,string> ("pass",pass),
                      new KeyValuePair <string,string> ("user",Preferences.Get("user_id", 0).ToString()),
                      new KeyValuePair <string,string> ("key_m",Avtorization),
                       new KeyValuePair <string,string> ("base_id",Preferences.Get("FirebaseInstanceId", "0")),
                      new KeyValuePair <string,string> ("object","delite_user")

                });
                    var client = new HttpClient();
                    var reply = await client.PostAsync(uri, content).ConfigureAwait(true);
                    var reply_text = await reply.Content.ReadAsStringAsync();
                    // A reply equal to this fixed string is skipped without any alert.
                    if (reply_text.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var user = JsonConvert.DeserializeObject<Vallaza.Models.Auth_user>(reply_text.ToString());
                        string succes = user.Sucess.ToString();
                        if (succes == "Удаление прошло успешно")
                        {
                            await DependencyService.Get<App.ISQLiteConnector>().GetConnection().QueryAsync<Account>("delete from account");
                            Preferences.Remove("login");
                            SecureStorage.Remove("pass");
                            RefreshDataAccount();
                            await DisplayAlert("Удаление аккаунта", "Аккаунт успешно удален!", "Ок");

                        }
                        else
                        {
                            DisplayAlert("Удаление аккаунта", "Ошибка при удалении аккаунта!", "Ок");
                        }
                    }
                }
                catch (Exception e)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }


        private async void Save_data(object Sender, EventArgs e)
        {
            await Task.Delay(100);
            // Not awaited, so the refresh below reads the local table right after the send starts.
            Async_send_data(Preferences.Get("user_id", 0).ToString(), telephone_text.Text, adres_text.Text);
            RefreshDataAccount();
        }


        /// <summary>
        /// Expects `login` in mask form. It strips the separators and the leading "+" before
        /// posting. Removal runs from the highest index down so the earlier indices stay valid:
        /// "+7(999)123-45-67" becomes "79991234567".
        /// </summary>
        public async void Async_Auorization(string login, string pass)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {
                    string login_full = login;
                    login = login.Remove(13, 1);
                    login = login.Remove(10, 1);
                    login = login.Remove(6, 1);
                    login = login.Remove(2, 1);
                    login = login.Remove(0, 1);
                    string Avtorization = Preferences.Get("avtorization", "1");
                    var uri = new Uri($"{Preferences.Get("link_main", "")}/application_v2/user.php");
                    // The version values come from `OnPlatform<string>` resources, cast to string
                    // for the current platform.
                    var content = new FormUrlEncodedContent(new[]
                  {
                    new KeyValuePair <string,string> ("phone",login),
                     new KeyValuePair <string,string> ("password",pass),
                     new KeyValuePair <string,string> ("version_code",(string)(OnPlatform<string>)Application.Current.Resources["Version_code"]),
                      new KeyValuePair <string,string> ("version",(string)(OnPlatform<string>)Application.Current.Resources["Version"]),
                      new KeyValuePair <string,string> ("platform",Device.OS.ToString()),
                      new KeyValuePair <string,string> ("object","login_user")
                });
                    var client = new HttpClient();
                    var reply = await client.PostAsync(uri, content).ConfigureAwait(true);
                    var reply_text = await reply.Content.ReadAsStringAsync();
                    if (reply_text.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var user = JsonConvert.DeserializeObject<Vallaza.Models.Auth_user>(reply_text.ToString());
                        // Sign-in counts as successful only when the returned Id is greater than 1
                        // and the account is enabled. Anything else is reported as a wrong login
                        // or password.
                        if (user.Id > 1 & user.Enabled == 1)
                        {
                            // Stores the digits-only login, while the account row and
                            // `Contact_info` keep the masked form in `login_full`.
                            Preferences.Set("login", login);
                            await SecureStorage.SetAsync("pass", pass);
                            // Clearing first keeps at most one account row, so the following count
                            // check always passes after a successful delete.
                            await _connection.QueryAsync<Account>("delete from account");
                            if (_connection.QueryAsync<Account>("select * from account").Result.Count == 0)
                            {
                                // The row key comes from `user.User`, whereas the `user_id`
                                // preference stores `user.Id`.
                                Account account = new Account
                                {
                                    Id = user.User,
                                };
                                Preferences.Set("user_id", user.Id);
                                Preferences.Set("Contact_info", login_full);
                                account.Name = user.Name;
                                account.Emails = user.Email;
                                account.Streets = user.Adres;
                                account.Bals = user.Cash;
                                account.Contact = login_full;
                                await _connection.InsertAsync(account);
                            }
                            List<Account> accounts = _connection.QueryAsync<Account>("select * from account").Result;
                            // Sends the device's messaging id to the server now that a user is
                            // signed in. The alert and redraw follow.
                            InternetConnectGetPost.Refresh_firebase_id();
                            await DisplayAlert("Вход", "Авторизация прошла успешно!", "Ок");
                            RefreshDataAccount();

                        }
                        else
                        {
                            DisplayAlert("Вход", "Неверный логин или пароль! Проверьте, данные!", "Ок");
                        }
                    }
                }
                catch (Exception e)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Posts a `remind_user` request for the given email. The reset overlay closes only when
        /// the reply's `Sucess` text exactly matches the server's confirmation message. Offline
        /// calls and exceptions return without any alert.
        /// </summary>
        public async void Async_reset_password(string Emails)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                SQLiteAsyncConnection _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
                try
                {

                    string Avtorization = Preferences.Get("avtorization", "1");
                    var uri = new Uri($"{Preferences.Get("link_main", "")}/application_v2/user.php");
                    var content = new FormUrlEncodedContent(new[]
                  {
                    new KeyValuePair <string,string> ("K_E_Y","YOUR_API_KEY"),
                    new KeyValuePair <string,string> ("email",Emails),

                      new KeyValuePair <string,string> ("object","remind_user")

                });
                    var client = new HttpClient();
                    var reply = await client.PostAsync(uri, content).ConfigureAwait(true);
                    var reply_text = await reply.Content.ReadAsStringAsync();
                    if (reply_text.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
                    {
                        var user = JsonConvert.DeserializeObject<Vallaza.Models.Auth_user>(reply_text.ToString());
                        string succes = user.Sucess.ToString();
                        if (succes == "На Ваш email отправлен новый пароль")
                        {

                            await DisplayAlert("Сброс пароля", "Пароль будет выслан на ваш Email!", "Ок");
                            await FilterOverlay_reset_password.TranslateTo(FilterOverlay_reset_password.X, 0 - (FilterOverlay_reset_password.Y + 500), 250);
                            FilterOverlay_reset_password.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert("Сброс пароля", "Ошибка при востановлении пароля!", "Ок");
                        }
                    }
                }
                catch (Exception e)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
    }
}
