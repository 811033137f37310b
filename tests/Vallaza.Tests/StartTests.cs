/*
 * These tests check app start through an AppRun session. One test checks that the menu and local
 * tables are filled from the server, and others check drawer and bottom-bar navigation. The last
 * two start the session with launch false, so the Firebase switch values are written before
 * run.Launch reads them.
 */
using System.Linq;
using Firebase.Database;
using Vallaza.ViewsPage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Vallaza.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_shows_menu_with_the_servers_categories_and_banners_and_fills_the_tables()
        {
            using (var run = AppRun.Start())
            {
                Assert.IsType<MainPage>(Platform.ShownPages[0]);
                var menu = run.Shown<Menu_main>();
                // The result of this wait is not asserted, so a timeout simply falls through to
                // the checks below. The wait lasts until at least one category has loaded its
                // children.
                run.RunUntil(() => AppRun.Items<Categories>(menu.FindByName<CollectionView>("Categories_List2")).Any(c => c.Children != null));
                var categories = AppRun.Items<Categories>(menu.FindByName<CollectionView>("Categories_List2"));
                // Category names must match the server's, in the same order.
                Assert.Equal(run.Server.Shop.Categories.Select(c => c.Name), categories.Select(c => c.Name));
                Assert.Equal(2, AppRun.Items<Baners>(menu.FindByName<CollectionView>("banner_view")).Count);
                // The table counts are read only once all four image rows have been written.
                run.RunUntil(() => run.Db<Images>("select * from Images").Count == 4);
                Assert.Equal(3, run.Db<Categories>("select * from categories").Count);
                Assert.Equal(2, run.Db<Categories_children>("select * from categories_children").Count);
                Assert.Equal(4, run.Db<Product>("select id from product").Count);
                Assert.Equal(5, run.Db<Variants>("select * from Variants").Count);
                Assert.Equal(4, run.Db<CategoriesProduct>("select * from product_categories").Count);
            }
        }

        [Fact]
        public void Drawer_items_open_their_pages()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Акции");
                run.WaitFor<Ivent_page>();
                run.Drawer("Доставка");
                run.WaitFor<Delivery_page>();
                run.Drawer("Способы оплаты");
                run.WaitFor<Oplat_page>();
                run.Drawer("Контакты");
                run.WaitFor<Contact_page>();
                run.Drawer("Личный кабинет");
                run.WaitFor<Settings>();
                run.Drawer("Меню");
                run.WaitFor<Menu_main>();
                // Opening the menu from the drawer leaves no Settings page shown.
                Assert.Null(run.Shown<Settings>());
            }
        }

        [Fact]
        public void Bottom_bar_of_the_menu_opens_orders_promotions_basket_and_the_category_panel()
        {
            using (var run = AppRun.Start())
            {
                var menu = run.Shown<Menu_main>();
                var overlay = menu.FindByName<ContentView>("FilterOverlay");
                AppRun.Tap(menu.FindByName<StackLayout>("stckHome"));
                // The home tap on the menu opens the category overlay. The wait lasts until the
                // overlay is visible, slid to X 0 and fully opaque.
                Assert.True(run.RunUntil(() => overlay.IsVisible && overlay.TranslationX == 0 && overlay.Opacity == 1));

                AppRun.Tap(menu.FindByName<StackLayout>("stckOrders"));
                run.WaitFor<Orders_list>();
                // The drawer's menu item is used to get back to the menu between bottom-bar taps.
                run.Drawer("Меню");
                menu = run.WaitFor<Menu_main>();
                AppRun.Tap(menu.FindByName<StackLayout>("stckIvents"));
                run.WaitFor<Ivent_page>();
                run.Drawer("Меню");
                menu = run.WaitFor<Menu_main>();
                AppRun.Tap(menu.FindByName<StackLayout>("stckBascket"));
                run.WaitFor<Basket_view>();
            }
        }

        [Fact]
        public void App_switch_set_to_2_closes_the_app_at_start()
        {
            using (var run = AppRun.Start(launch: false))
            {
                // Wait blocks until the write completes, so the value is stored before launch.
                // With the value 2, the activity must finish and the main looper must quit.
                Firebase("Vallaza/enabled").PutAsync("{\"values\":\"2\"}").Wait();
                run.Launch();
                Assert.True(run.RunUntil(() => run.Activity.IsFinishing));
                Assert.True(Android.OS.Looper.MainLooper.IsQuit);
            }
        }

        [Fact]
        public void An_outdated_version_code_shows_the_warning_on_the_menu()
        {
            using (var run = AppRun.Start(launch: false))
            {
                Firebase("Vallaza/enabled").PutAsync("{\"values\":\"1\"}").Wait();
                Firebase("Vallaza/versioncode").PutAsync("{\"Android\":21,\"iOS\":30}").Wait();
                run.Launch();
                // The Android version code read from Firebase is stored in preferences as the
                // string 21.
                Assert.True(run.RunUntil(() => Xamarin.Essentials.Preferences.Get("app_version_code", "0") == "21"));
                // The warning is not raised at launch. It appears only after the menu is opened
                // through the drawer.
                Assert.DoesNotContain(Platform.Alerts, a => a.Title == "Важно!");
                run.Drawer("Меню");
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Важно!" && a.Message == "Версия приложения устарела!Обновите приложение!")));
            }
        }

        /// <summary>
        /// Each call builds a new client for the fixed database address and returns a query for the
        /// given child path.
        /// </summary>
        static Firebase.Database.Query.ChildQuery Firebase(string path) =>
            new FirebaseClient("https://delivery-db.example/").Child(path);
    }
}
