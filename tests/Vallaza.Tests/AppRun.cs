using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.OS;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Services;
using Vallaza.Droid;
using ShopServerApp = Vallaza.ShopServer.ShopServerApp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Vallaza.Tests
{
    /// <summary>
    /// Starts what the program starts: the shop server in-process on a free port, a fresh personal
    /// folder, the setting pointed at the server, and MainActivity launched as the host launches
    /// it. A test then acts as a user would and runs the main looper until the result shows.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public ShopServerApp Server { get; }
        public string Home { get; }
        public MainActivity Activity { get; private set; }

        AppRun()
        {
            Home = Directory.CreateTempSubdirectory("vallaza-").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Android.App.Application.Context = new Android.App.Application(Path.Combine(AppContext.BaseDirectory, "Assets"));
            Server = ShopServerApp.Start();
            Environment.SetEnvironmentVariable("VALLAZA_SHOP_URL", Server.BaseAddress);
            CrossToastPopUp.Shown.Clear();
            Platform.Alerts.Clear();
            Platform.OpenedUris.Clear();
            Platform.AlertAnswer = null;
            Android.App.NotificationManager.Posted.Clear();
            ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = true;
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// A fresh install; launched unless the test first prepares the device.
        /// </summary>
        public static AppRun Start(bool launch = true)
        {
            var run = new AppRun();
            if (launch)
                run.Launch();
            return run;
        }

        /// <summary>
        /// What the host does after the application context: the main looper, the launcher activity.
        /// Returns once Menu_main is shown and its data loaded.
        /// </summary>
        public void Launch()
        {
            Looper.Prepare();
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            RunUntil(() => Activity.IsFinishing || Shown<ViewsPage.Menu_main>() != null);
            // Online, the start downloads the catalogue; a user waits for it.
            RunUntil(() => Activity.IsFinishing || !CrossConnectivity.Current.IsConnected
                || (Db<Product>("select id from product").Count > 0 && Xamarin.Essentials.Preferences.Get("check_loader", 0) == 0));
            Settle();
        }

        /// <summary>
        /// The program started again on the same device, as after closing it.
        /// </summary>
        public void Relaunch()
        {
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
            Launch();
        }

        public MainPage Main => (MainPage)Application.Current.MainPage;

        /// <summary>
        /// A named element of a page, whether its view is XAML or built in code.
        /// </summary>
        public static T Field<T>(Page page, string name) =>
            (T)page.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(page);

        /// <summary>
        /// Opens a section of the menu as the app's own taps do.
        /// </summary>
        public T Open<T>(int menu) where T : Page
        {
            Main.NavigateFromMenu(menu);
            return WaitFor<T>();
        }

        /// <summary>
        /// The top shown page of that type, or null.
        /// </summary>
        public T Shown<T>() where T : Page => Platform.ShownPages.OfType<T>().LastOrDefault();

        public bool RunUntil(Func<bool> condition, double seconds = 15) => Looper.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        /// <summary>
        /// Lets the work that the last action started (server calls, database writes) finish.
        /// </summary>
        public void Settle(double seconds = 1) => Looper.RunFor(TimeSpan.FromSeconds(seconds));

        /// <summary>
        /// Waits for the page to show and to finish what its appearing started.
        /// </summary>
        public T WaitFor<T>() where T : Page
        {
            Assert.True(RunUntil(() => Shown<T>() != null), typeof(T).Name + " is not shown");
            Settle();
            return Shown<T>();
        }

        /// <summary>
        /// Puts a product's variant in the basket as a user does: the product list of its
        /// category, the variant picked on its card, then "+" once a time (the card's "В КОРЗИНУ"
        /// adds its shown variant the same way).
        /// </summary>
        public void AddToBasket(int category, int product, int variant, int count)
        {
            Main.NavigateFromMenu(7);
            WaitFor<ViewsPage.Basket_view>();
            Xamarin.Essentials.Preferences.Set("children_id", category);
            var list = Field<CollectionView>(Open<ViewsPage.Product_view>(4), "Categories_List2");
            View Card() => Item(list, Items<Product_view_class>(list).Single(p => p.Id == product));
            for (int i = 0; i < count; i++)
            {
                var picker = Named<Picker>(Card(), "ccc");
                picker.SelectedItem = ((IEnumerable<Variants>)picker.ItemsSource).Single(v => v.Id == variant);
                int before = Db<Basket>("select * from basket where variants=?", variant).Sum(b => b.Count);
                Click(Named<Button>(Card(), "Button_pl"));
                Assert.True(RunUntil(() => Db<Basket>("select * from basket where variants=?", variant).Sum(b => b.Count) == before + 1));
                Settle(0.3);
            }
        }

        /// <summary>
        /// The basket's "ОФОРМИТЬ ЗАКАЗ", as a user leaves the basket for the checkout.
        /// </summary>
        public ViewsPage.AddOrders Checkout()
        {
            var basket = Open<ViewsPage.Basket_view>(7);
            Click(Field<Button>(basket, "sendOrders"));
            var page = WaitFor<ViewsPage.AddOrders>();
            // The form is ready once its loading indicator stops.
            Assert.True(RunUntil(() => !Field<ActivityIndicator>(page, "indicator_load").IsRunning));
            return page;
        }

        public static void FillForm(Page page, string name = "Пётр", string street = "ул. Мира, 1", string comment = null)
        {
            Field<Entry>(page, "CName").Text = name;
            Field<Entry>(page, "CContact").Text = "+7(9997654321";
            Field<Entry>(page, "CStreet").Text = street;
            if (comment != null)
                Field<Entry>(page, "CComents").Text = comment;
        }

        /// <summary>
        /// Checks out the basket and sends the order, paying online or later; returns the
        /// server's order.
        /// </summary>
        public ShopServer.Order PlaceOrder(bool payOnline = false, string comment = null)
        {
            var page = Checkout();
            FillForm(page, comment: comment);
            int orders = Server.Shop.Orders.Count;
            AlertAnswer(a => a.Title == "Оплата онлайн" && payOnline);
            Click(Field<Button>(page, "sendOrders"));
            Assert.True(RunUntil(() => Shown<ViewsPage.AddOrders>() == null));
            Settle();
            AlertAnswer(null);
            return Server.Shop.Orders.Skip(orders).Single();
        }

        /// <summary>
        /// The payer's step on the bank's page shown in the payment's web view: posts its form, and
        /// the web view goes on to the address the reply redirects to, as a browser does.
        /// </summary>
        public void Pay()
        {
            var web = Field<WebView>(WaitFor<ViewsPage.PaymentView>(), "webs");
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var reply = http.PostAsync(((UrlWebViewSource)web.Source).Url, new FormUrlEncodedContent(new Dictionary<string, string> { ["pay"] = "1" })).Result)
                web.Source = reply.Headers.Location.ToString();
        }

        static void AlertAnswer(Func<AlertArguments, bool> answer) => Platform.AlertAnswer = answer;

        /// <summary>
        /// Logs in on the account page with the shop's user, as a user types it.
        /// </summary>
        public void LogIn(string phone = "9991234567", string password = "12345")
        {
            Drawer("Личный кабинет");
            var page = WaitFor<ViewsPage.Settings>();
            Field<Entry>(page, "Login").Text = "+7(" + phone;
            Field<Entry>(page, "Password").Text = password;
            Click(Field<Button>(page, "send_logining"));
            Assert.True(RunUntil(() => Platform.Alerts.Any(a => a.Message == "Авторизация прошла успешно!")));
            Settle();
        }

        /// <summary>
        /// Chooses an item of the drawer by its title.
        /// </summary>
        public void Drawer(string title)
        {
            var list = Main.FindByName<ListView>("navigationDrawerList");
            // The drawer clears its choice once the page it opened is in place.
            Assert.True(RunUntil(() => list.SelectedItem == null));
            list.SelectedItem = ((IEnumerable<Models.HomeMenuItem>)list.ItemsSource).Single(i => i.Title == title);
        }

        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        }

        public static void Click(Button button) => ((IButtonController)button).SendClicked();

        /// <summary>
        /// A tap on an element carrying the TouchEffect command.
        /// </summary>
        public static void Touch(BindableObject view) =>
            TouchEffect.TouchEff.GetCommand(view).Execute(TouchEffect.TouchEff.GetCommandParameter(view));

        /// <summary>
        /// The elements under root, depth first.
        /// </summary>
        public static IEnumerable<T> All<T>(Element root) where T : Element
        {
            if (root is T match)
                yield return match;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var found in All<T>(child))
                    yield return found;
        }

        public static T Named<T>(Element root, string name) where T : Element =>
            All<T>(root).First(e => e.StyleId == name);

        /// <summary>
        /// The view that a list shows for one of its items, as the device makes it.
        /// </summary>
        public static View Item(ItemsView list, object item)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            view.Parent = list;
            return view;
        }

        /// <summary>
        /// A tap on an item of a list whose template carries the TouchEffect command.
        /// </summary>
        public static void TouchItem(ItemsView list, object item) =>
            Touch(All<VisualElement>(Item(list, item)).First(e => TouchEffect.TouchEff.GetCommand(e) != null));

        public static List<T> Items<T>(VisualElement list) =>
            ((System.Collections.IEnumerable)(list is ListView listView ? listView.ItemsSource : ((ItemsView)list).ItemsSource)).Cast<T>().ToList();

        /// <summary>
        /// Rows of the app's database.
        /// </summary>
        public List<T> Db<T>(string sql, params object[] args) where T : new()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "database_Vallaza_newbd.db");
            using (var db = new SQLite.SQLiteConnection(path))
                return db.Query<T>(sql, args);
        }

        public void Dispose()
        {
            Looper.MainLooper?.Quit();
            // The looper's context takes no more work; the server stops on a plain one.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Server.Dispose();
        }
    }
}
