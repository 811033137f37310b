/*
 * Drives the account page of a fresh install end to end. Each test starts an AppRun, which brings
 * up an in-process shop server, an empty personal folder and the launched app. It reaches Settings
 * through the drawer or AppRun.LogIn, types into entries and clicks buttons found by field name.
 * It then runs the main looper until an alert, a visibility change or a server or database state
 * appears. Results are checked in three places: the server's Shop users, the app's SQLite account
 * table, and Preferences with SecureStorage. Confirmation dialogs are answered through
 * Platform.AlertAnswer, which AppRun clears at the start of every run.
 */
using System.Linq;
using Vallaza.Models;
using Vallaza.ViewsPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Vallaza.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Alerts pile up for the whole run, so once a message has shown this stays true. A second
        /// showing of the same message has to be counted instead, as the login test does.
        /// </summary>
        static bool Alerted(string message) => Platform.Alerts.Any(a => a.Message == message);

        /// <summary>
        /// The logged-in state means gldiv shown and login_div hidden. The five values are compared
        /// as one tuple so that a failure prints all of them together. The address is read from an
        /// Entry because the page lets it be edited and saved.
        /// </summary>
        static void AssertAccountShown(Settings page, string name, string phone, string email, string points, string address)
        {
            Assert.True(AppRun.Field<StackLayout>(page, "gldiv").IsVisible);
            Assert.False(AppRun.Field<StackLayout>(page, "login_div").IsVisible);
            Assert.Equal((name, phone, email, points, address),
                (AppRun.Field<Label>(page, "fio_text").Text, AppRun.Field<Label>(page, "telephone_text").Text, AppRun.Field<Label>(page, "email_text").Text,
                 AppRun.Field<Label>(page, "Bals_text").Text, AppRun.Field<Entry>(page, "adres_text").Text));
        }

        [Fact]
        public void Login_checks_the_form_and_the_credentials_and_survives_a_restart()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Личный кабинет");
                var page = run.WaitFor<Settings>();
                var login = AppRun.Field<Entry>(page, "Login");
                var password = AppRun.Field<Entry>(page, "Password");
                var send = AppRun.Field<Button>(page, "send_logining");

                // Only five digits follow the prefix, so the form check fails even though a
                // password is given.
                login.Text = "+7(99912";
                password.Text = "12345";
                AppRun.Click(send);
                Assert.True(run.RunUntil(() => Alerted("Не все поля заполненны! Проверьте, данные!")));
                // The Login entry masks what is typed: the full number "+7(9991234567" becomes
                // "+7(999)123-45-67".
                login.Text = "+7(9991234567";
                Assert.Equal("+7(999)123-45-67", login.Text);
                password.Text = "";
                AppRun.Click(send);
                // Alerted would already be true from the first failure, so the second rejection,
                // now for the empty password, is proven by a count of two.
                Assert.True(run.RunUntil(() => Platform.Alerts.Count(a => a.Message == "Не все поля заполненны! Проверьте, данные!") == 2));

                password.Text = "54321";
                AppRun.Click(send);
                // A refused login must leave the account table empty.
                Assert.True(run.RunUntil(() => Alerted("Неверный логин или пароль! Проверьте, данные!")));
                Assert.Empty(run.Db<Account>("select * from account"));

                password.Text = "12345";
                AppRun.Click(send);
                Assert.True(run.RunUntil(() => Alerted("Авторизация прошла успешно!")));
                // Settle lets the account data saved and shown after the success alert finish
                // before the page is read.
                run.Settle();
                // User 2 is the server's account for the phone and password typed here. Its name,
                // email and address are read from the server, while its points must show as 120.
                var user = run.Server.Shop.Users.Single(u => u.Id == 2);
                AssertAccountShown(page, user.Name, "+7(999)123-45-67", user.Email, "120", user.Adres);
                // The stored login keeps digits only: "+7(999)123-45-67" becomes "79991234567".
                Assert.Equal("79991234567", Preferences.Get("login", ""));
                Assert.Equal(2, Preferences.Get("user_id", 0));
                // The password goes to secure storage, not to the plain preferences.
                Assert.False(Preferences.ContainsKey("pass"));
                Assert.Equal("12345", SecureStorage.GetAsync("pass").Result);

                // Relaunch pops any popups and creates MainActivity again over the same home
                // folder, so the account can only come back from what the app stored.
                run.Relaunch();
                run.Drawer("Личный кабинет");
                AssertAccountShown(run.WaitFor<Settings>(), user.Name, "+7(999)123-45-67", user.Email, "120", user.Adres);
            }
        }

        [Fact]
        public void Registration_logs_the_new_user_in_and_a_taken_phone_shows_the_servers_error()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Личный кабинет");
                var page = run.WaitFor<Settings>();
                // Opens the registration overlay and fills its four fields once the overlay is
                // visible, then submits. Only the phone and email differ between calls.
                void Register(string phone, string email)
                {
                    AppRun.Click(AppRun.Field<Button>(page, "send_register"));
                    Assert.True(run.RunUntil(() => AppRun.Field<ContentView>(page, "FilterOverlay_registered").IsVisible));
                    AppRun.Field<Entry>(page, "Name_reg").Text = "Анна";
                    AppRun.Field<Entry>(page, "Phone_reg").Text = phone;
                    AppRun.Field<Entry>(page, "Reg_mails").Text = email;
                    AppRun.Field<Entry>(page, "Password_reg").Text = "qwerty";
                    AppRun.Click(AppRun.Field<Button>(page, "send_register_reg"));
                }

                Register("+7(9125556677", "anna@example.com");
                // A successful registration also logs the user in, so both alerts must appear.
                Assert.True(run.RunUntil(() => Alerted("Регистрация прошла удачно!") && Alerted("Авторизация прошла успешно!")));
                run.Settle();
                var user = run.Server.Shop.Users.Single(u => u.Email == "anna@example.com");
                // The server keeps the phone as digits ("+7(9125556677" gives "79125556677") and
                // the password as typed.
                Assert.Equal(("79125556677", "qwerty"), (user.Phone, user.Password));
                // A new user has 0 points. The address shown is whatever the server holds for the
                // new user.
                AssertAccountShown(page, "Анна", "+7(912)555-66-77", "anna@example.com", "0", user.Adres);
                Assert.Equal(user.Id, Preferences.Get("user_id", 0));
                Assert.False(AppRun.Field<ContentView>(page, "FilterOverlay_registered").IsVisible);

                // This phone is the one user 2 logs in with, so the server rejects it and its
                // error text is shown.
                Register("+7(9991234567", "other@example.com");
                Assert.True(run.RunUntil(() => Alerted("Пользователь с таким телефоном или email уже зарегестрирован!")));
                // The refused registration adds no user to the server.
                Assert.Equal(2, run.Server.Shop.Users.Count);
            }
        }

        [Fact]
        public void Password_reset_sends_the_email_and_closes_its_panel()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Личный кабинет");
                var page = run.WaitFor<Settings>();
                var panel = AppRun.Field<ContentView>(page, "FilterOverlay_reset_password");
                // Reset_password is a Label, so the tap goes through its tap gesture recognizers.
                AppRun.Tap(AppRun.Field<Label>(page, "Reset_password"));
                Assert.True(run.RunUntil(() => panel.IsVisible));
                AppRun.Field<Entry>(page, "email_reset").Text = "ivan@example.com";
                AppRun.Click(AppRun.Field<Button>(page, "xsend_reset_password"));
                // Both the alert and the hidden panel are waited for, so the order in which they
                // happen does not matter.
                Assert.True(run.RunUntil(() => Alerted("Пароль будет выслан на ваш Email!") && !panel.IsVisible));
            }
        }

        [Fact]
        public void Saving_the_address_updates_the_server_and_the_account()
        {
            using (var run = AppRun.Start())
            {
                // LogIn leaves the Settings page on screen, so Shown finds it without another
                // wait.
                run.LogIn();
                var page = run.Shown<Settings>();
                AppRun.Field<Entry>(page, "adres_text").Text = "ул. Новая, 5";
                AppRun.Click(AppRun.Field<Button>(page, "save_data_button"));
                Assert.True(run.RunUntil(() => Alerted("Адрес успешно изменен")));
                Assert.Equal("ул. Новая, 5", run.Server.Shop.Users.Single(u => u.Id == 2).Adres);
                // The local account row keeps the address in its Streets column.
                Assert.Equal("ул. Новая, 5", run.Db<Account>("select * from account").Single().Streets);
            }
        }

        [Fact]
        public void Logout_removes_the_account_and_shows_the_login()
        {
            using (var run = AppRun.Start())
            {
                run.LogIn();
                var page = run.Shown<Settings>();
                AppRun.Click(AppRun.Field<Button>(page, "exists_button"));
                Assert.True(run.RunUntil(() => AppRun.Field<StackLayout>(page, "login_div").IsVisible));
                Assert.False(AppRun.Field<StackLayout>(page, "gldiv").IsVisible);
                // Logout must clear the account from all three stores: the account table, the
                // login and pass preferences, and the secure-storage password.
                Assert.Empty(run.Db<Account>("select * from account"));
                Assert.False(Preferences.ContainsKey("login") || Preferences.ContainsKey("pass"));
                Assert.Null(SecureStorage.GetAsync("pass").Result);
            }
        }

        [Fact]
        public void Deleting_the_account_asks_first_then_deletes_it_on_the_server_and_here()
        {
            using (var run = AppRun.Start())
            {
                run.LogIn();
                var page = run.Shown<Settings>();
                // With no AlertAnswer set, the confirmation is not accepted. After settling, the
                // account row must still be there.
                AppRun.Click(AppRun.Field<Button>(page, "Delete_button"));
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Удаление аккаунта!")));
                run.Settle();
                Assert.Single(run.Db<Account>("select * from account"));

                // From here on, any alert with the deletion title is answered yes.
                Platform.AlertAnswer = a => a.Title == "Удаление аккаунта!";
                AppRun.Click(AppRun.Field<Button>(page, "Delete_button"));
                Assert.True(run.RunUntil(() => Alerted("Аккаунт успешно удален!")));
                // Deletion removes user 2 on the server as well as the local row and stored login,
                // and the page falls back to the login form.
                Assert.DoesNotContain(run.Server.Shop.Users, u => u.Id == 2);
                Assert.Empty(run.Db<Account>("select * from account"));
                Assert.False(Preferences.ContainsKey("login"));
                Assert.True(AppRun.Field<StackLayout>(page, "login_div").IsVisible);
            }
        }

        [Fact]
        public void The_account_follows_the_servers_points_address_and_name()
        {
            using (var run = AppRun.Start())
            {
                run.LogIn();
                // The server runs in the same process, so its Shop is changed under a lock on it
                // while the app's requests may be reading it.
                lock (run.Server.Shop)
                {
                    var user = run.Server.Shop.Users.Single(u => u.Id == 2);
                    (user.Cash, user.Adres, user.Name) = (500, "пр. Победы, 7", "Иван Сидоров");
                }
                run.Drawer("Меню");
                run.WaitFor<Menu_main>();
                // Opening the main menu makes the app refresh the account from the server. The
                // points are polled because the refresh finishes after the page shows.
                Assert.True(run.RunUntil(() => run.Db<Account>("select * from account").Single().Bals == 500));
                var account = run.Db<Account>("select * from account").Single();
                Assert.Equal(("пр. Победы, 7", "Иван Сидоров"), (account.Streets, account.Name));
                // The points change again after the menu's refresh stored 500. The account page
                // must therefore show 140, not the stored value.
                lock (run.Server.Shop)
                    run.Server.Shop.Users.Single(u => u.Id == 2).Cash = 140;
                run.Drawer("Личный кабинет");
                // The account page shows what its own refresh brought on that visit.
                AssertAccountShown(run.WaitFor<Settings>(), "Иван Сидоров", "+7(999)123-45-67", "ivan@example.com", "140", "пр. Победы, 7");
            }
        }

        [Fact]
        public void Call_back_popup_calls_the_shop_or_sends_the_contact_to_the_server()
        {
            using (var run = AppRun.Start())
            {
                run.LogIn();
                run.Drawer("Меню");
                var menu = run.WaitFor<Menu_main>();
                ((IMenuItemController)menu.ToolbarItems.Single()).Activate();
                Assert.True(run.RunUntil(() => run.Shown<called_view>() != null));
                var popup = run.Shown<called_view>();
                AppRun.Click(AppRun.Field<Button>(popup, "button_call"));
                // The call button opens a tel: address, which the platform records in OpenedUris.
                Assert.True(run.RunUntil(() => Platform.OpenedUris.Any(u => u.ToString() == "tel:+7(000)00-00-00")));

                AppRun.Click(AppRun.Field<Button>(popup, "zacaz"));
                Assert.True(run.RunUntil(() => AppRun.Field<Grid>(popup, "telephone").IsVisible));
                // The contact field is prefilled with the logged-in account's formatted phone.
                Assert.Equal("+7(999)123-45-67", AppRun.Field<Entry>(popup, "CContact").Text);
                AppRun.Click(AppRun.Field<Button>(popup, "ostavit"));
                Assert.True(run.RunUntil(() => AppRun.Field<Label>(popup, "text").Text == "Спасибо за обращение! До связи!"));
                // The server's call request is polled on its own, apart from the thank-you text.
                Assert.True(run.RunUntil(() => run.Server.Shop.CallRequests.Any(c => c.Contact == "+7(999)123-45-67")));
            }
        }
    }
}
