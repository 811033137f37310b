/*
 * Checks the Android platform side of the app: push messages and the notifications they post,
 * Firebase token storage, the user record kept in the Firebase realtime database, the custom Entry
 * and Picker renderers, the local database file and the screen size. Tests run the app through
 * AppRun and use helpers that record pushes, posted notifications and the shown pages. The
 * realtime database is read back with Node, which returns null when a path has no data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Firebase.Database;
using Firebase.Messaging;
using Newtonsoft.Json.Linq;
using Vallaza.Droid;
using Vallaza.ViewsPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Vallaza.Tests
{
    public class HeadTests
    {
        /// <summary>
        /// Reads the node at the given path once and blocks until the result arrives.
        /// </summary>
        static JObject Node(string host, string path) =>
            new FirebaseClient(host).Child(path).OnceSingleAsync<JObject>().Result;

        [Fact]
        public void A_data_push_notifies_and_opens_its_page_at_the_next_menu_once()
        {
            using (var run = AppRun.Start())
            {
                foreach (var (type, page) in new[] { ("status", typeof(Orders_list)), ("ivents", typeof(Ivent_page)) })
                {
                    // A data-only push carries its type, title and body as key/value pairs.
                    FirebaseMessagingService.Deliver(new RemoteMessage(new Dictionary<string, string>
                    {
                        ["type_notification"] = type, ["title"] = "Заказ " + type, ["body"] = "Текст " + type,
                    }));
                    Assert.True(run.RunUntil(() => NotificationManager.Posted.Any(n => n.Title == "Заказ " + type)));
                    var notification = NotificationManager.Posted.Single(n => n.Title == "Заказ " + type);
                    Assert.Equal(("Текст " + type, "com.pridebex.Vallaza"), (notification.Text, notification.ChannelId));
                    // Until the next menu visit, the push type is stored under
                    // "type_notification".
                    Assert.Equal(type, Preferences.Get("type_notification", "0"));
                    // A tap on it opens MainActivity with the push's data.
                    Assert.Equal((typeof(MainActivity), type), (notification.ContentIntent.Intent.Component, notification.ContentIntent.Intent.Extras["type_notification"]));

                    // The next "Меню" tap opens the push's page, Orders_list or Ivent_page, in
                    // place of the menu, and resets the stored type to "0".
                    run.Drawer("Меню");
                    Assert.True(run.RunUntil(() => Platform.ShownPages.Any(p => p.GetType() == page)));
                    Assert.Equal("0", Preferences.Get("type_notification", "0"));
                    // A second "Меню" tap shows the main menu, so the redirect happens only once.
                    run.Drawer("Меню");
                    run.WaitFor<Menu_main>();
                    run.Settle();
                    Assert.NotNull(run.Shown<Menu_main>());
                    // Each round ends on a page other than the menu before the next push is
                    // delivered.
                    run.Drawer("Контакты");
                    run.WaitFor<Contact_page>();
                }
            }
        }

        [Fact]
        public void A_notification_push_shows_its_title_and_body()
        {
            using (var run = AppRun.Start())
            {
                // A push with a notification payload and empty data is shown using that payload's
                // title and body.
                FirebaseMessagingService.Deliver(new RemoteMessage(new Dictionary<string, string>(), new RemoteMessage.Notification("Акция", "Скидка 10%")));
                Assert.True(run.RunUntil(() => NotificationManager.Posted.Any()));
                var notification = NotificationManager.Posted.Single();
                Assert.Equal(("Акция", "Скидка 10%"), (notification.Title, notification.Text));
            }
        }

        [Fact]
        public void Tokens_are_stored_at_the_first_start_and_when_they_change()
        {
            using (var run = AppRun.Start())
            {
                // At the first start, the current instance token is stored under
                // "FirebaseInstanceId", and a new token replaces it.
                Assert.Equal(Firebase.Iid.FirebaseInstanceId.Instance.Token, Preferences.Get("FirebaseInstanceId", ""));
                FirebaseMessagingService.DeliverNewToken("token-2");
                Assert.True(run.RunUntil(() => Preferences.Get("FirebaseInstanceId", "") == "token-2"));
            }
        }

        [Fact]
        public void The_user_record_moves_from_the_instance_id_to_the_contact()
        {
            using (var run = AppRun.Start())
            {
                var id = Preferences.Get("FirebaseInstanceId", "");
                // The test waits for version_app because that field shows the user record has been
                // written under the instance id.
                Assert.True(run.RunUntil(() => Node("https://delivery-db.example/", "Vallaza/users/" + id)?["version_app"] != null));
                var record = Node("https://delivery-db.example/", "Vallaza/users/" + id);
                // Before login, the record is keyed by the instance id, has contact "0" and site
                // user id 0, and records the platform and the app version.
                Assert.Equal((id, "0", 0, "Android"), ((string)record["account_id"], (string)record["contact"], (int)record["site_user_id"], (string)record["platform"]));
                Assert.Equal("Version 1.0.3.6", (string)record["version_app"]["Android"]);
                Assert.NotNull((string)record["date_active"]);
                // A basket node is placed under the instance id so the test can check that login
                // removes it.
                new FirebaseClient("https://delivery-db.example/").Child("Vallaza/basket/" + id).PutAsync("{\"1011\":1}").Wait();

                // After login, the record and the basket under the instance id are deleted. The
                // record is written again under the user's contact, keeps the instance id as
                // account_id and gets site user id 2.
                run.LogIn();
                Assert.True(run.RunUntil(() => Node("https://delivery-db.example/", "Vallaza/users/" + id) == null));
                Assert.Null(Node("https://delivery-db.example/", "Vallaza/basket/" + id));
                record = Node("https://delivery-db.example/", "Vallaza/users/+7(999)123-45-67");
                Assert.Equal((id, "+7(999)123-45-67", 2), ((string)record["account_id"], (string)record["contact"], (int)record["site_user_id"]));
            }
        }

        [Fact]
        public void Entries_and_pickers_get_the_heads_renderers_on_shown_pages()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Личный кабинет");
                var entry = AppRun.Field<Entry>(run.WaitFor<Settings>(), "Login");
                var renderer = Platform.GetRenderer(entry);
                Assert.Equal("Vallaza.Droid.CustomEntryRenderer", renderer.GetType().FullName);
                // The custom entry renderer gives the native control a transparent
                // GradientDrawable background, white hint text and zero padding on every side.
                var control = ((Xamarin.Forms.Platform.Android.ViewRenderer<Entry, Xamarin.Forms.Platform.Android.FormsEditText>)renderer).Control;
                Assert.Equal((int)Android.Graphics.Color.Transparent, ((GradientDrawable)control.Background).Color.DefaultColor);
                Assert.Equal((int)Android.Graphics.Color.White, control.HintTextColors.DefaultColor);
                Assert.Equal((0, 0, 0, 0), (control.PaddingLeft, control.PaddingTop, control.PaddingRight, control.PaddingBottom));

                // Checkout opens from a basket holding one line, which gives the page with the
                // delivery picker.
                run.AddToBasket(3, 104, 1041, 1);
                var picker = AppRun.Field<Picker>(run.Checkout(), "Delivery_type");
                var pickerRenderer = Platform.GetRenderer(picker);
                Assert.Equal("Vallaza.Droid.CustomPickerRenderer", pickerRenderer.GetType().FullName);
                var pickerControl = ((Xamarin.Forms.Platform.Android.ViewRenderer<Picker, Android.Widget.EditText>)pickerRenderer).Control;
                Assert.Equal((int)Android.Graphics.Color.Transparent, ((GradientDrawable)pickerControl.Background).Color.DefaultColor);
            }
        }

        [Fact]
        public void The_database_is_copied_at_the_first_start_and_an_old_one_gets_the_new_column()
        {
            // The run is not launched yet, so the test can first check that no database file
            // exists.
            using (var run = AppRun.Start(launch: false))
            {
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "database_Vallaza_newbd.db");
                Assert.False(File.Exists(path));
                run.Launch();
                // The first launch creates the database file, and its tables include basket.
                Assert.Contains("basket", run.Db<Table>("select name from sqlite_master where type='table'").Select(t => t.Name));
                // The activity is closed before the file is opened directly, and then the app is
                // relaunched.
                run.Activity.FinishAffinity();

                using (var db = new SQLite.SQLiteConnection(path))
                    db.Execute("alter table type_Delivery drop column NamePrice");
                run.Relaunch();
                Assert.Contains("NamePrice", run.Db<Table>("pragma table_info(type_Delivery)").Select(t => t.Name));
            }
        }

        [Fact]
        public void The_screen_size_is_kept_in_device_independent_units()
        {
            using (var run = AppRun.Start())
                Assert.Equal((720, 360), (App.ScreenHeight, App.ScreenWidth));
        }

        public class Table
        {
            public string Name { get; set; }
        }
    }
}
