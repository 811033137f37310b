/*
 * Drives the app through the AppRun harness against a fake shop server and checks the catalogue
 * screens: the main menu's banners and category tiles, the submenu, the product list with its
 * filter chips and basket buttons, the side category panel, promotions, contacts, delivery and
 * payment pages, and the data refresh calls. Each test starts its own AppRun inside a using block,
 * so app state, preferences and the local database are scoped to that run. Tests choose a category
 * by writing "children_id" or "Menu_children" to Preferences before opening a page, because the
 * pages read these values when they load. RunUntil polls until a condition holds and returns false
 * on timeout, which the Assert calls turn into failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Toast;
using Vallaza.Models;
using Vallaza.ViewsPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;
using Xunit;

namespace Vallaza.Tests
{
    /// <summary>
    /// Data the assertions rely on: the server offers categories "Пицца", "Напитки" and "Десерты"
    /// in that order, Пицца has children 11 and 12, products 101 to 104 exist, and category 3 holds
    /// only product 104.
    /// </summary>
    public class CatalogueTests
    {
        [Fact]
        public void Banners_move_on_every_5_seconds_and_wrap_after_the_last()
        {
            using (var run = AppRun.Start())
            {
                var banners = AppRun.Field<CollectionView>(run.Shown<Menu_main>(), "banner_view");
                var shown = new List<int>();
                // Every automatic scroll request is recorded by the index it targets.
                banners.ScrollToRequested += (s, e) => shown.Add(e.Index);
                Assert.True(run.RunUntil(() => shown.Count >= 3, 20));
                // The order 1, 0, 1 shows the carousel moving forward from the first banner, going
                // back to index 0 after index 1, and then moving forward again.
                Assert.Equal(new[] { 1, 0, 1 }, shown.Take(3));
            }
        }

        [Fact]
        public void A_category_tile_opens_the_submenu_when_it_has_children_and_the_product_list_when_not()
        {
            using (var run = AppRun.Start())
            {
                var tiles = AppRun.Field<CollectionView>(run.Shown<Menu_main>(), "Categories_List2");
                // "Напитки" has no children, so touching it goes directly to a product list that
                // holds only product 103.
                AppRun.TouchItem(tiles, AppRun.Items<Categories>(tiles).Single(c => c.Name == "Напитки"));
                var products = run.WaitFor<Product_view>();
                Assert.Equal(new[] { 103 }, AppRun.Items<Product_view_class>(AppRun.Field<CollectionView>(products, "Categories_List2")).Select(p => p.Id));

                // The drawer returns to the main menu so the second tile is touched on a fresh
                // menu page.
                run.Drawer("Меню");
                tiles = AppRun.Field<CollectionView>(run.WaitFor<Menu_main>(), "Categories_List2");
                AppRun.TouchItem(tiles, AppRun.Items<Categories>(tiles).Single(c => c.Name == "Пицца"));
                var submenu = run.WaitFor<Menu_children>();
                // When the category has children, the submenu opens in place of the product list,
                // and no Product_view is shown.
                Assert.Null(run.Shown<Product_view>());
                Assert.Equal(new[] { 11, 12 }, AppRun.Items<Categories_children>(AppRun.Field<ListView>(submenu, "Categories_List2")).Select(c => c.Id));
            }
        }

        [Fact]
        public void Submenu_cards_open_the_product_list_of_the_child_and_its_panel_closes_fully()
        {
            using (var run = AppRun.Start())
            {
                // The submenu page loads the children of the category stored under
                // "Menu_children", here category 1.
                Preferences.Set("Menu_children", 1);
                var submenu = run.Open<Menu_children>((int)MenuItemType.submenu);
                var overlay = AppRun.Field<ContentView>(submenu, "FilterOverlay");
                // Tapping the home strip slides the category overlay in to TranslationX 0. Tapping
                // the overlay slides it back to -500 and fades it to Opacity 0, and both values
                // must reach these end points.
                AppRun.Tap(AppRun.Field<StackLayout>(submenu, "stckHome"));
                Assert.True(run.RunUntil(() => overlay.IsVisible && overlay.TranslationX == 0));
                AppRun.Tap(overlay);
                Assert.True(run.RunUntil(() => overlay.TranslationX == -500 && overlay.Opacity == 0));

                var cards = AppRun.Field<ListView>(submenu, "Categories_List2");
                // Setting SelectedItem has the same effect as a user picking a card, and the page
                // answers by storing the child's id and opening its product list.
                cards.SelectedItem = AppRun.Items<Categories_children>(cards).Single(c => c.Id == 12);
                var products = run.WaitFor<Product_view>();
                // Card 12 writes 12 to "children_id", and the product list then holds only product
                // 102.
                Assert.Equal(12, Preferences.Get("children_id", 0));
                Assert.Equal(new[] { 102 }, AppRun.Items<Product_view_class>(AppRun.Field<CollectionView>(products, "Categories_List2")).Select(p => p.Id));
            }
        }

        [Fact]
        public void Product_list_shows_the_childrens_products_and_a_chip_filters_them()
        {
            using (var run = AppRun.Start())
            {
                // Category 1 has children, so the product list shows the chip strip and the
                // products of every child, here 101 and 102. Sorting the ids keeps the check
                // independent of display order.
                Preferences.Set("children_id", 1);
                var page = run.Open<Product_view>((int)MenuItemType.menu_list);
                var strip = AppRun.Field<CollectionView>(page, "children_view");
                var list = AppRun.Field<CollectionView>(page, "Categories_List2");
                Assert.True(strip.IsVisible);
                Assert.Equal(new[] { 101, 102 }, AppRun.Items<Product_view_class>(list).Select(p => p.Id).OrderBy(id => id));

                var pepperoni = AppRun.Items<Categories_children>(strip).Single(c => c.Id == 12);
                var chip = AppRun.Item(strip, pepperoni);
                // Tapping a chip narrows the list to the products of that child only, so 101
                // disappears and 102 remains.
                AppRun.Tap(chip);
                Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Count == 1));
                Assert.Equal(102, AppRun.Items<Product_view_class>(list).Single().Id);
                // The chip records its selected state as the string "True" and turns LightCoral.
                Assert.Equal("True", pepperoni.Active);
                Assert.Equal(Color.LightCoral, chip.BackgroundColor);

                // Category 2 has no children, so when the list opens again from the promotions
                // page the strip must be hidden.
                Preferences.Set("children_id", 2);
                run.Drawer("Акции");
                run.WaitFor<Ivent_page>();
                page = run.Open<Product_view>((int)MenuItemType.menu_list);
                Assert.False(strip.IsVisible);
            }
        }

        [Fact]
        public void Product_card_adds_to_the_basket_once_per_variant_and_the_picker_switches_the_variant()
        {
            // The run is created without launching so the server data can be changed before the
            // app first downloads it.
            using (var run = AppRun.Start(launch: false))
            {
                // A whole-number price, as the shop may send one.
                run.Server.Shop.Products.Single(p => p.Id == 104).Variants.Single().Price = "250";
                run.Launch();
                // The test logs in because the bonus label appears only for a user with an
                // account.
                run.LogIn();
                // Child 11 holds one product, 101, so Card() always finds exactly one item.
                Preferences.Set("children_id", 11);
                var page = run.Open<Product_view>((int)MenuItemType.menu_list);
                var list = AppRun.Field<CollectionView>(page, "Categories_List2");
                // The card of the list's only product, as shown now.
                View Card() => AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single());
                // The product list of a category, opened again from another section.
                void Reopen(int category)
                {
                    Preferences.Set("children_id", category);
                    run.Drawer("Акции");
                    run.WaitFor<Ivent_page>();
                    run.Open<Product_view>((int)MenuItemType.menu_list);
                }
                var card = Card();
                var add = AppRun.Named<Button>(card, "but_add");
                Assert.Equal("В КОРЗИНУ", add.Text);
                // Prices are shown with two decimals and a currency suffix, and the card starts on
                // the cheapest variant 1011.
                Assert.Equal("350.00 руб.", AppRun.Named<Label>(card, "Price").Text);
                // 5% of the cheapest variant in bonus points, for a user with an account.
                Assert.Equal("17", AppRun.Named<StackLayout>(card, "stcach").Children.OfType<Label>().Single().Text);

                AppRun.Click(add);
                // The Add_basket flag on the list item must change before "+" appears, so the test
                // waits for it before looking for Button_pl.
                run.RunUntil(() => AppRun.Items<Product_view_class>(list).Single().Add_basket == "1");
                AppRun.Click(AppRun.Named<Button>(Card(), "Button_pl"));
                // After the add button and one "+", variant 1011 forms one basket line with count
                // 2.
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Sum(b => b.Count) == 2));
                var line = run.Db<Basket>("select * from basket").Single();
                Assert.Equal(1011, line.Variants);
                card = Card();
                // While the product is in the basket, the add button shows the "in basket" text
                // and is disabled.
                Assert.Equal("В КОРЗИНЕ", AppRun.Named<Button>(card, "but_add").Text);
                Assert.False(AppRun.Named<Button>(card, "but_add").IsEnabled);

                var picker = AppRun.Named<Picker>(card, "ccc");
                // Choosing variant 1012 in the picker changes the card's price to that variant's
                // 550.00.
                picker.SelectedItem = ((IEnumerable<Variants>)picker.ItemsSource).Single(v => v.Id == 1012);
                card = Card();
                Assert.Equal("550.00 руб.", AppRun.Named<Label>(card, "Price").Text);
                AppRun.Click(AppRun.Named<Button>(card, "Button_pl"));
                // A second variant adds its own basket line and does not raise the count of the
                // first line.
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Count == 2));
                // The list is loaded again, showing the cheapest variant.
                Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Single().Variant_id == 1011));
                AppRun.Click(AppRun.Named<Button>(Card(), "Button_min"));
                // "−" on the reloaded card acts on variant 1011, so its count falls from 2 to 1.
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket where variants=1011").Single().Count == 1));

                // "−" takes both lines of the product away; a chip's list then shows the card addable.
                AppRun.Click(AppRun.Named<Button>(Card(), "Button_min"));
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Count == 1));
                // Product 101 still has a basket line, so its add_basket column keeps the value
                // "1".
                Assert.Equal("1", run.Db<Product_view_class>("select add_basket from product where id=101").Single().Add_basket);
                card = Card();
                picker = AppRun.Named<Picker>(card, "ccc");
                // Selecting variant 1012 again points "−" at the last remaining line, and removing
                // it empties the basket.
                picker.SelectedItem = ((IEnumerable<Variants>)picker.ItemsSource).Single(v => v.Id == 1012);
                AppRun.Click(AppRun.Named<Button>(Card(), "Button_min"));
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Count == 0));
                // With the basket empty, the product list is reopened for category 1 and filtered
                // to child 11 to check that the card has been reset.
                Reopen(1);
                var strip = AppRun.Field<CollectionView>(page, "children_view");
                AppRun.Tap(AppRun.Item(strip, AppRun.Items<Categories_children>(strip).Single(c => c.Id == 11)));
                Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Count == 1));
                add = AppRun.Named<Button>(Card(), "but_add");
                Assert.Equal("В КОРЗИНУ", add.Text);
                // With no basket lines left, the card goes back to the addable text and its button
                // is enabled.
                Assert.True(add.IsEnabled);

                // 5% of the whole-number price 250.
                Reopen(3);
                // Category 3 lists only product 104, whose variant price was changed to "250"
                // before launch. 5% of 250 is 12.5, which is shown as "12".
                Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Select(p => p.Id).SequenceEqual(new[] { 104 })));
                Assert.Equal("12", AppRun.Named<StackLayout>(Card(), "stcach").Children.OfType<Label>().Single().Text);
            }
        }

        [Fact]
        public void Out_of_stock_products_cannot_be_added()
        {
            using (var run = AppRun.Start())
            {
                // Category 2 has one product, and it is out of stock.
                Preferences.Set("children_id", 2);
                var list = AppRun.Field<CollectionView>(run.Open<Product_view>((int)MenuItemType.menu_list), "Categories_List2");
                var add = AppRun.Named<Button>(AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single()), "but_add");
                // An out-of-stock product shows "Нет в наличии" on its add button, and the button
                // cannot be pressed.
                Assert.Equal("Нет в наличии", add.Text);
                Assert.False(add.IsEnabled);
            }
        }

        [Fact]
        public void The_category_panel_of_every_page_lists_the_categories_and_opens_a_product_list()
        {
            using (var run = AppRun.Start())
            {
                // Each entry pairs a NavigateFromMenu index with the page type it opens. Every
                // page listed has the same left panel fields: stckHome, FilterOverlay and
                // Categories_List_left.
                var pages = new (int Menu, Type Page)[]
                {
                    (0, typeof(Menu_main)), (1, typeof(Ivent_page)), (2, typeof(Delivery_page)), (3, typeof(Menu_children)),
                    (5, typeof(Contact_page)), (6, typeof(Oplat_page)), (7, typeof(Basket_view)), (8, typeof(AddOrders)),
                    (9, typeof(Orders_list)), (10, typeof(View_Orders)), (12, typeof(AddOrders_restart)), (13, typeof(Settings)),
                    (15, typeof(PaymentView)), (4, typeof(Product_view)),
                };
                foreach (var (menu, type) in pages)
                {
                    run.Main.NavigateFromMenu(menu);
                    // type.Name is passed as the failure message so a failed check names the page
                    // it was testing.
                    Assert.True(run.RunUntil(() => Platform.ShownPages.Any(p => p.GetType() == type)), type.Name);
                    run.Settle();
                    // Earlier rounds can leave pages of the same type on the stack, such as a
                    // Product_view opened from the panel, so the last one shown is taken.
                    var page = Platform.ShownPages.Last(p => p.GetType() == type);
                    var overlay = AppRun.Field<View>(page, "FilterOverlay");
                    AppRun.Tap(AppRun.Field<StackLayout>(page, "stckHome"));
                    Assert.True(run.RunUntil(() => overlay.IsVisible && overlay.TranslationX == 0 && overlay.Opacity == 1), type.Name);
                    var panel = AppRun.Field<CollectionView>(page, "Categories_List_left");
                    // The panel fills asynchronously, so the test waits until all three categories
                    // are present before reading them.
                    Assert.True(run.RunUntil(() => panel.ItemsSource is IEnumerable<Categories> list && list.Count() == 3), type.Name);
                    var categories = AppRun.Items<Categories>(panel);
                    Assert.Equal(new[] { "Пицца", "Напитки", "Десерты" }, categories.Select(c => c.Name));

                    AppRun.Tap(overlay);
                    Assert.True(run.RunUntil(() => overlay.TranslationX == -500 && overlay.Opacity == 0), type.Name);

                    // The third category, "Десерты", has id 3. Touching it stores 3 under
                    // "children_id" and opens a product list that holds only 104.
                    AppRun.TouchItem(panel, categories[2]);
                    Assert.True(run.RunUntil(() => Preferences.Get("children_id", 0) == 3 && run.Shown<Product_view>() != null), type.Name);
                    var list = AppRun.Field<CollectionView>(run.Shown<Product_view>(), "Categories_List2");
                    Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Select(p => p.Id).SequenceEqual(new[] { 104 })), type.Name);
                    // The stored id is reset to 0 so that the next round's wait for the value 3
                    // only succeeds after that round's own tap.
                    Preferences.Set("children_id", 0);
                }
            }
        }

        [Fact]
        public void Promotions_list_the_servers_offers_and_one_opens_its_preview()
        {
            using (var run = AppRun.Start())
            {
                run.Drawer("Акции");
                var page = run.WaitFor<Ivent_page>();
                var list = AppRun.Field<CollectionView>(page, "Categories_List2");
                // The server offers two promotions. The list must show them in the server's order,
                // and each image loads from the shop's stock-image path with the promotion's file
                // name appended.
                Assert.True(run.RunUntil(() => AppRun.Items<Ivent>(list).Count == 2));
                var offer = AppRun.Items<Ivent>(list).Last();
                Assert.Equal(run.Server.Shop.Promotions.Select(p => p.Name), AppRun.Items<Ivent>(list).Select(i => i.Name));
                Assert.Equal("http://shop.example/files/stock/" + offer.Image, ((UriImageSource)AppRun.All<FFImageLoading.Forms.CachedImage>(AppRun.Item(list, offer)).Single().Source).Uri.ToString());

                // Selecting an offer opens its preview with the same title and image file.
                list.SelectedItem = offer;
                var preview = run.WaitFor<Ivent_prevew>();
                Assert.Equal(offer.Name, AppRun.Field<Label>(preview, "title").Text);
                Assert.EndsWith("/" + offer.Image, ((UriImageSource)AppRun.Field<Image>(preview, "images").Source).Uri.ToString());
            }
        }

        [Fact]
        public void Contacts_show_the_servers_page_and_offline_the_stored_one()
        {
            using (var run = AppRun.Start())
            {
                // The contacts text is the body of server page 6, and it is displayed as HTML.
                var body = run.Server.Shop.Pages.Single(p => p.Id == 6).Body;
                run.Drawer("Контакты");
                var label = AppRun.Field<Label>(run.WaitFor<Contact_page>(), "body_contact");
                Assert.True(run.RunUntil(() => label.Text == body));
                Assert.Equal(TextType.Html, label.TextType);

                ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = false;
                run.Relaunch();
                run.Drawer("Контакты");
                label = AppRun.Field<Label>(run.WaitFor<Contact_page>(), "body_contact");
                Assert.Equal(body, label.Text);
            }
        }

        [Fact]
        public void Delivery_and_payment_pages_show_the_servers_types_on_every_visit()
        {
            using (var run = AppRun.Start())
            {
                // The pages are visited twice to check that the lists fill on a return visit as
                // well as on the first visit.
                for (int visit = 0; visit < 2; visit++)
                {
                    run.Drawer("Доставка");
                    var deliveries = AppRun.Field<CollectionView>(run.WaitFor<Delivery_page>(), "Delivery_list");
                    Assert.True(run.RunUntil(() => deliveries.ItemsSource is IEnumerable<Type_Delivery>));
                    // Name and Description are compared together, in order, for each delivery type
                    // and each payment type.
                    Assert.Equal(run.Server.Shop.Deliveries.Select(d => d.Name + d.Description), AppRun.Items<Type_Delivery>(deliveries).Select(d => d.Name + d.Description));

                    run.Drawer("Способы оплаты");
                    var payments = AppRun.Field<CollectionView>(run.WaitFor<Oplat_page>(), "Payment_list");
                    Assert.True(run.RunUntil(() => payments.ItemsSource is IEnumerable<Type_payment>));
                    Assert.Equal(run.Server.Shop.PaymentTypes.Select(p => p.Name + p.Description), AppRun.Items<Type_payment>(payments).Select(p => p.Name + p.Description));
                }
            }
        }

        [Fact]
        public void Data_calls_fill_their_tables_and_keep_them_when_the_server_has_no_data()
        {
            using (var run = AppRun.Start())
            {
                // Each refresh task is started and then polled until it completes, not awaited.
                void Call(Func<Task> refresh)
                {
                    var task = refresh();
                    Assert.True(run.RunUntil(() => task.IsCompleted));
                }
                void RefreshAll()
                {
                    Call(InternetConnectGetPost.RefreshDataAsync_Categories);
                    Call(InternetConnectGetPost.RefreshDataAsync_Ivent);
                    Call(InternetConnectGetPost.RefreshDataAsync_Baners);
                    Call(InternetConnectGetPost.RefreshDataAsyncContact);
                }
                // Each table is turned into one comma-joined string, and these are joined with
                // ";", so the order of rows and tables is checked as well as their content.
                string Tables() => string.Join(";", new[]
                {
                    string.Join(",", run.Db<Categories>("select * from categories").Select(c => c.Name)),
                    string.Join(",", run.Db<Categories_children>("select * from categories_children").Select(c => c.Name)),
                    string.Join(",", run.Db<Ivent>("select * from Ivent").Select(i => i.Name)),
                    string.Join(",", run.Db<Baners>("select * from Baners").Select(b => b.Filename)),
                    string.Join(",", run.Db<Type_contact>("select * from type_contact").Select(p => p.Id)),
                });

                // The product download lowers its loader flag once every row of a large catalogue is stored.
                lock (run.Server.Shop)
                    for (int id = 1000; id < 1300; id++)
                        run.Server.Shop.Products.Add(new Vallaza.ShopServer.Product { Id = id, MetaTitle = "Товар " + id, Cash = "5" });
                InternetConnectGetPost.RefreshDataAsync_Product();
                Assert.True(run.RunUntil(() => Preferences.Get("check_loader", 1) == 0));
                // The 300 added products with ids 1000 to 1299, plus the four seeded products 101
                // to 104, give 304 rows.
                Assert.Equal(304, run.Db<Product>("select id from product").Count);

                RefreshAll();
                var shop = run.Server.Shop;
                var expected = string.Join(";", new[]
                {
                    string.Join(",", shop.Categories.Select(c => c.Name)),
                    string.Join(",", shop.Categories.SelectMany(c => c.Children ?? new List<Vallaza.ShopServer.Category>()).Select(c => c.Name)),
                    string.Join(",", shop.Promotions.Select(p => p.Name)),
                    string.Join(",", shop.Banners.Select(b => b.Filename)),
                    string.Join(",", shop.Pages.Select(p => p.Id)),
                });
                Assert.Equal(expected, Tables());

                lock (shop)
                {
                    // The server now returns empty lists, and refreshing again must leave the
                    // stored rows unchanged.
                    shop.Categories.Clear();
                    shop.Promotions.Clear();
                    shop.Banners.Clear();
                    shop.Pages.Clear();
                }
                RefreshAll();
                Assert.Equal(expected, Tables());
            }
        }

        [Fact]
        public void Offline_the_menu_warns_and_shows_the_categories_of_an_earlier_start()
        {
            using (var run = AppRun.Start())
            {
                ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = false;
                // The first, connected start has already stored the categories, so the relaunch
                // reads them from the database.
                run.Relaunch();
                var menu = run.Shown<Menu_main>();
                // Offline, the app shows both a toast and an alert.
                Assert.Contains("Нет соединения с интернетом!", CrossToastPopUp.Shown);
                Assert.Contains(Platform.Alerts, a => a.Title == "Нет соединения с интернетом");
                var categories = AppRun.Items<Categories>(AppRun.Field<CollectionView>(menu, "Categories_List2"));
                Assert.Equal(new[] { "Пицца", "Напитки", "Десерты" }, categories.Select(c => c.Name));
                // The stored categories keep their children, and Пицца has two.
                Assert.Equal(2, categories[0].Children.Count);
            }
        }
    }
}
