/*
 * Tests the basket, checkout and order flow against the in-process shop server. Products go into
 * the basket through AppRun.AddToBasket, as a user taps them, and the basket and checkout pages
 * are read and clicked by field name. Each outcome is checked on the page, in the app's SQLite
 * tables, in the server's Shop lists, and in the basket copy kept with Firebase Realtime Database.
 * Several tests change the server's stock, products or deliveries between user steps to reach the
 * refusal, stock-cut and offline paths. Repeat walks from the orders list to View_Orders and its
 * repeat button, which leads to AddOrders_restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.Database;
using Plugin.Connectivity;
using Plugin.Toast;
using Vallaza.ViewsPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Vallaza.Tests
{
    public class BasketTests
    {
        /// <summary>
        /// The cloud basket is keyed by the Contact_info preference when it is set, otherwise by
        /// FirebaseInstanceId, otherwise by "0".
        /// </summary>
        static string FirebaseKey => Preferences.Get("Contact_info", Preferences.Get("FirebaseInstanceId", "0"));

        /// <summary>
        /// A node counts as present when a one-time read of that path returns non-null. The read
        /// blocks until it answers.
        /// </summary>
        static bool HasNode(string host, string path) =>
            new FirebaseClient(host).Child(path).OnceSingleAsync<object>().Result != null;

        // The basket table's lines as (variant, count).
        static IEnumerable<(int, int)> Lines(AppRun run) =>
            run.Db<Basket>("select * from basket").Select(b => (b.Variants, b.Count)).OrderBy(b => b);

        /// <summary>
        /// Collects every label text under a row, depth first, so a value can be found without
        /// knowing which label holds it.
        /// </summary>
        static List<string> Texts(Element row) => AppRun.All<Label>(row).Select(l => l.Text).ToList();

        // The viewed order's "Повторить заказ", from its card on the orders list.
        static void Repeat(AppRun run, int order)
        {
            // Menu item 9 opens Orders_list; OrdersTests.Card picks the card for the given order
            // id.
            var card = OrdersTests.Card(run.Open<Orders_list>(9), order);
            AppRun.Click(AppRun.All<Button>(card).Single(b => b.Text == "Просмотреть"));
            var view = run.WaitFor<View_Orders>();
            // The repeat button is the first child of the stack used as basket_list's footer.
            AppRun.Click((Button)((StackLayout)AppRun.Field<CollectionView>(view, "basket_list").Footer).Children[0]);
        }

        [Fact]
        public void Basket_shows_its_lines_and_plus_minus_change_them_down_to_the_empty_view()
        {
            // The app is not launched yet, so product 104's first variant gets a stock of 2 on the
            // server before the launch downloads the catalogue.
            using (var run = AppRun.Start(launch: false))
            {
                run.Server.Shop.Products.Single(p => p.Id == 104).Variants[0].Stock = 2;
                run.Launch();
                run.AddToBasket(11, 101, 1011, 2);
                run.AddToBasket(3, 104, 1041, 1);
                // A cloud copy of the basket is written under the device's key, so the test can
                // see when the app deletes it.
                new FirebaseClient("https://shop-cart.example/").Child("Vallaza/basket/" + FirebaseKey).PutAsync("{\"1011\":2}").Wait();

                var page = run.Open<Basket_view>(7);
                var list = AppRun.Field<FlexLayout>(page, "basket_list");
                var total = AppRun.Field<Label>(page, "Col_tovar");
                // Two of variant 1011 at 350 plus one of 1041 make 950, so 1041 costs 950 − 700 =
                // 250.
                Assert.Equal("В корзине 3 товаров на сумму 950 руб.", total.Text);
                Assert.Equal(2, list.Children.Count);
                var margherita = list.Children.Single(r => ((Basket_views)r.BindingContext).Variants == 1011);
                var cheesecake = list.Children.Single(r => ((Basket_views)r.BindingContext).Variants == 1041);
                Assert.Contains("350руб.", Texts(margherita));
                Assert.Contains("2", Texts(margherita));
                Assert.NotNull(((Basket_views)margherita.BindingContext).Images_one);

                var plus = AppRun.Named<Button>(cheesecake, "addbask");
                Assert.True(plus.IsEnabled);
                // One more cheesecake reaches the stock of 2. The plus button turns disabled and
                // the total becomes 4 items for 950 + 250 = 1200.
                AppRun.Click(plus);
                Assert.Equal("2", AppRun.Named<Label>(cheesecake, "count_binding").Text);
                Assert.False(plus.IsEnabled);
                Assert.Equal("В корзине 4 товаров на сумму 1200 руб.", total.Text);

                Button Minus(View row) => AppRun.All<Button>(row).Single(b => b.Text == "-");
                // The first minus takes margherita from 2 to 1. The second removes its row and
                // clears product 101's add_basket flag.
                AppRun.Click(Minus(margherita));
                Assert.Equal("1", AppRun.Named<Label>(margherita, "count_binding").Text);
                AppRun.Click(Minus(margherita));
                Assert.DoesNotContain(list.Children, r => ((Basket_views)r.BindingContext).Variants == 1011);
                Assert.Equal(0, run.Db<Product>("select * from product where id=101").Single().Add_basket ? 1 : 0);
                // The basket still has a line, so its cloud copy must stay.
                Assert.True(HasNode("https://shop-cart.example/", "Vallaza/basket/" + FirebaseKey));

                // Each row is looked up again in the list before its next click, instead of
                // reusing an earlier reference.
                cheesecake = list.Children.Single();
                AppRun.Click(Minus(cheesecake));
                AppRun.Click(Minus(list.Children.Single()));
                // With the last line gone, the empty view replaces the order button. The cloud
                // copy is polled because its deletion finishes later.
                Assert.Empty(list.Children);
                Assert.True(AppRun.Field<StackLayout>(page, "not_tovar").IsVisible);
                Assert.False(AppRun.Field<Button>(page, "sendOrders").IsVisible);
                Assert.True(run.RunUntil(() => !HasNode("https://shop-cart.example/", "Vallaza/basket/" + FirebaseKey)));

                // The empty view's button leads back to the main menu.
                AppRun.Click(AppRun.Field<Button>(page, "not_tovar_button"));
                run.WaitFor<Menu_main>();
            }
        }

        [Fact]
        public void Checkout_shows_the_basket_the_servers_delivery_cost_and_payment_types_and_checks_the_form()
        {
            using (var run = AppRun.Start())
            {
                // Three of variant 1011 at 350 each give 1050.
                run.AddToBasket(11, 101, 1011, 3);
                var page = run.Checkout();
                Assert.Single(AppRun.Field<StackLayout>(page, "basket_list").Children);
                Assert.Equal("В корзине 3 товаров на сумму 1050 руб.", AppRun.Field<Label>(page, "Col_tovar").Text);
                var delivery = AppRun.Field<Picker>(page, "Delivery_type");
                var payment = AppRun.Field<Picker>(page, "oplat_type");
                var cost = AppRun.Field<Label>(page, "next_delivery");
                var send = AppRun.Field<Button>(page, "sendOrders");
                // Both pickers list the server's names in the server's order, and payment starts
                // on its first entry.
                Assert.Equal(run.Server.Shop.Deliveries.Select(d => d.Name), delivery.ItemsSource.Cast<Type_Delivery>().Select(d => d.Name));
                Assert.Equal(run.Server.Shop.PaymentTypes.Select(p => p.Name), payment.ItemsSource.Cast<Type_payment>().Select(p => p.Name));
                Assert.Equal(0, payment.SelectedIndex);
                // No one is logged in here, so the points section stays hidden.
                Assert.False(AppRun.Field<StackLayout>(page, "bals_stack").IsVisible);

                // Курьер is free from 1000, Экспресс always costs 350.
                Assert.Equal(0, delivery.SelectedIndex);
                // At 1050 the first delivery type adds nothing, so no cost shows and the button
                // total equals the basket. Picking the second adds 350: 1050 + 350 = 1400.
                Assert.False(cost.IsVisible);
                Assert.Equal("ОФОРМИТЬ ЗА 1050 руб.", send.Text);
                delivery.SelectedIndex = 1;
                Assert.True(run.RunUntil(() => cost.IsVisible && send.Text == "ОФОРМИТЬ ЗА 1400 руб."));
                Assert.Equal("Стоимость доставки: 350 руб.", cost.Text);

                // An empty name fails the form check. The checkout alert shows, nothing reaches
                // the server and the button stays usable.
                AppRun.FillForm(page, name: "");
                AppRun.Click(send);
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Оформление заказа")));
                run.Settle();
                Assert.Empty(run.Server.Shop.Orders);
                Assert.True(send.IsEnabled);
            }
        }

        [Fact]
        public void Placing_an_order_stores_it_clears_the_basket_and_asks_about_paying_online()
        {
            using (var run = AppRun.Start())
            {
                // Logged in, the form is prefilled from user 2's account and the points checkbox
                // is offered.
                run.LogIn();
                run.AddToBasket(11, 101, 1011, 1);
                run.AddToBasket(3, 104, 1041, 1);
                var page = run.Checkout();
                Assert.Equal("Иван Петров", AppRun.Field<Entry>(page, "CName").Text);
                Assert.Equal("+7(999)123-45-67", AppRun.Field<Entry>(page, "CContact").Text);
                Assert.Equal(run.Server.Shop.Users.Single(u => u.Id == 2).Adres, AppRun.Field<Entry>(page, "CStreet").Text);
                Assert.True(AppRun.Field<StackLayout>(page, "bals_stack").IsVisible);
                Assert.True(AppRun.Field<CheckBox>(page, "check_bals").IsEnabled);
                // The basket is 350 + 250 = 600, so the first delivery type costs 200 here.
                Assert.Equal("Стоимость доставки: 200 руб.", AppRun.Field<Label>(page, "next_delivery").Text);
                // When logged in, the cloud basket key is the formatted phone. The node is written
                // so the test can watch the order delete it.
                new FirebaseClient("https://orders-db.example/").Child("Vallaza/basket/+7(999)123-45-67").PutAsync("{\"1011\":1}").Wait();

                // No AlertAnswer is set, so the online-payment question is not accepted and the
                // app moves on to the orders list.
                AppRun.Click(AppRun.Field<Button>(page, "sendOrders"));
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Заказ оформлен")));
                run.WaitFor<Orders_list>();
                var order = run.Server.Shop.Orders.Single();
                Assert.Equal(new[] { (1011, 1), (1041, 1) }, order.Items.Select(i => (i.Variants, i.Count)).OrderBy(i => i));
                var stored = run.Db<Orders>("select * from orders").Single();
                Assert.Equal(order.Id, stored.Order_id);
                // The stored sum is 600 for goods plus 200 for delivery, 800 in all, with status
                // new and awaiting payment.
                Assert.Equal(("Новый", "Ждет оплаты", 800f), (stored.Status, stored.Status_payment, stored.Sum_payment));
                // There is one order_products row per basket line, and Id_order is matched as
                // text.
                Assert.Equal(2, run.Db<Order_products>("select * from order_products where Id_order=?", order.Id.ToString()).Count);
                Assert.Empty(run.Db<Basket>("select * from basket"));
                Assert.Empty(run.Db<Product>("select id from product where add_basket"));
                Assert.True(run.RunUntil(() => !HasNode("https://orders-db.example/", "Vallaza/basket/+7(999)123-45-67")));

                // A second order, with one cheesecake, checks that a failed cloud deletion does
                // not stop the order.
                run.AddToBasket(3, 104, 1041, 1);
                // The cloud copy of the basket cannot be deleted now; the order still goes on.
                var cloud = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".firebase", "orders-db.example.json");
                File.WriteAllText(cloud, "");
                // This time online payment is accepted. That opens PaymentView and creates a
                // server payment for the second order, stored locally under the same id.
                Platform.AlertAnswer = a => a.Title == "Оплата онлайн";
                page = run.Checkout();
                AppRun.Click(AppRun.Field<Button>(page, "sendOrders"));
                run.WaitFor<PaymentView>();
                var second = run.Server.Shop.Orders.Last();
                Assert.Equal(second.Id.ToString(), run.Server.Shop.Payments.Single().OrderId.ToString());
                Assert.Equal(run.Server.Shop.Payments.Single().Id, run.Db<Payment>("select * from payment where order_id=?", second.Id.ToString()).Single().Id);
            }
        }

        [Fact]
        public void An_order_the_server_refuses_gives_the_failure_alert_and_keeps_the_basket()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(3, 104, 1041, 1);
                var page = run.Checkout();
                AppRun.FillForm(page);
                // The product is removed from the server after the form is ready, so the server
                // refuses the order it receives.
                run.Server.Shop.Products.RemoveAll(p => p.Id == 104);
                AppRun.Click(AppRun.Field<Button>(page, "sendOrders"));
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Ошибка при оформлении заказа!")));
                // A refused order keeps the basket line and stores no local order.
                Assert.Single(run.Db<Basket>("select * from basket"));
                Assert.Empty(run.Db<Orders>("select * from orders"));
            }
        }

        [Fact]
        public void Checkout_cuts_a_line_to_the_servers_stock_and_returns_to_the_basket()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(11, 101, 1012, 3);
                run.AddToBasket(3, 104, 1041, 2);
                // After the basket holds 3×1012 and 2×1041, the server stock drops to 2 and 1, so
                // both lines are now short.
                run.Server.Shop.Products.Single(p => p.Id == 101).Variants.Single(v => v.Id == 1012).Stock = 2;
                run.Server.Shop.Products.Single(p => p.Id == 104).Variants.Single().Stock = 1;
                // The order button on the basket page starts the stock check before any checkout
                // form opens.
                AppRun.Click(AppRun.Field<Button>(run.Open<Basket_view>(7), "sendOrders"));
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Внимвние")));
                var page = run.WaitFor<Basket_view>();
                run.Settle();
                // The first short line is cut and the basket opened; the next waits for the next pass.
                Assert.Single(Platform.Alerts, a => a.Title == "Внимвние");
                Assert.Equal(new[] { (1012, 2), (1041, 2) }, Lines(run));
                // 4 items for 1600: 2×1012 + 2×250 = 1600, which gives 550 for variant 1012.
                Assert.Equal("В корзине 4 товаров на сумму 1600 руб.", AppRun.Field<Label>(page, "Col_tovar").Text);
                // The local Variants row takes the server's stock of 2.
                Assert.Equal(2, run.Db<Variants>("select * from Variants where id=1012").Single().Stock);
            }
        }

        [Fact]
        public void Repeat_checkout_sends_the_viewed_orders_lines_as_a_new_order_and_keeps_the_payment_page()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(11, 101, 1011, 2);
                run.AddToBasket(3, 104, 1041, 1);
                // The first order holds 2×1011 and 1×1041.
                var first = run.PlaceOrder();
                run.AddToBasket(12, 102, 1021, 1);
                Repeat(run, first.Id);
                var page = run.WaitFor<AddOrders_restart>();
                // The line added after that order is gone, because repeating loads the viewed
                // order's lines into the basket instead.
                Assert.Equal(new[] { (1011, 2), (1041, 1) }, Lines(run));
                // The pickers and the delivery cost arrive from the server after the page shows,
                // so they are polled.
                Assert.True(run.RunUntil(() => AppRun.Field<Picker>(page, "Delivery_type").ItemsSource != null && AppRun.Field<Label>(page, "next_delivery").IsVisible));
                Assert.Equal(2, AppRun.Field<StackLayout>(page, "basket_list").Children.Count);
                Assert.Equal("В корзине 3 товаров на сумму 950 руб.", AppRun.Field<Label>(page, "Col_tovar").Text);
                Assert.Equal(run.Server.Shop.Deliveries.Select(d => d.Name), AppRun.Field<Picker>(page, "Delivery_type").ItemsSource.Cast<Type_Delivery>().Select(d => d.Name));
                Assert.Equal(run.Server.Shop.PaymentTypes.Select(p => p.Name), AppRun.Field<Picker>(page, "oplat_type").ItemsSource.Cast<Type_payment>().Select(p => p.Name));
                Assert.Equal("Стоимость доставки: 200 руб.", AppRun.Field<Label>(page, "next_delivery").Text);
                // 950 plus 200 for delivery gives 1150 on the button.
                Assert.Equal("ОФОРМИТЬ ЗА 1150 руб.", AppRun.Field<Button>(page, "sendOrders").Text);

                // An empty street fails the form check, and no second order reaches the server.
                AppRun.FillForm(page, street: "");
                AppRun.Click(AppRun.Field<Button>(page, "sendOrders"));
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Оформление заказа")));
                Assert.Single(run.Server.Shop.Orders);

                AppRun.FillForm(page);
                Platform.AlertAnswer = a => a.Title == "Оплата онлайн";
                AppRun.Click(AppRun.Field<Button>(page, "sendOrders"));
                run.WaitFor<PaymentView>();
                run.Settle(2);
                // PaymentView must still be on screen after two more seconds of looper work.
                Assert.NotNull(run.Shown<PaymentView>());
                var second = run.Server.Shop.Orders.Last();
                Assert.NotEqual(first.Id, second.Id);
                Assert.Equal(first.Items.Select(i => (i.Variants, i.Count)), second.Items.Select(i => (i.Variants, i.Count)));
                // The repeated order is stored locally with the status Принят.
                Assert.Equal("Принят", run.Db<Orders>("select * from orders where order_id=?", second.Id).Single().Status);
                Assert.Equal(2, run.Db<Order_products>("select * from order_products where Id_order=?", second.Id.ToString()).Count);
                Assert.Empty(run.Db<Basket>("select * from basket"));
                Assert.Equal(second.Id, run.Server.Shop.Payments.Single().OrderId);

                // Short of stock: the first short line is cut and the basket opened.
                run.Server.Shop.Products.Single(p => p.Id == 101).Variants.Single(v => v.Id == 1011).Stock = 1;
                // Variant 1011 is now limited to 1 and 1041 to 0, so both lines of the first order
                // are short.
                run.Server.Shop.Products.Single(p => p.Id == 104).Variants.Single().Stock = 0;
                Repeat(run, first.Id);
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Внимвние")));
                run.WaitFor<Basket_view>();
                Assert.Single(Platform.Alerts, a => a.Title == "Внимвние");
                // 1011 drops from 2 to 1. 1041 keeps 1 although the server has none, waiting for
                // the next pass.
                Assert.Equal(new[] { (1011, 1), (1041, 1) }, Lines(run));
            }
        }

        [Fact]
        public void Repeat_checkout_opens_without_images_or_delivery_types_and_offline()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(3, 104, 1041, 1);
                var order = run.PlaceOrder();
                // The stored images and delivery types are deleted and the server has no
                // deliveries, so the page must build without them.
                run.Db<Images>("delete from Images");
                run.Db<Type_Delivery>("delete from type_Delivery");
                lock (run.Server.Shop)
                    run.Server.Shop.Deliveries.Clear();
                Repeat(run, order.Id);
                var page = run.WaitFor<AddOrders_restart>();
                // The line is polled because the page fills its list after it shows.
                Assert.True(run.RunUntil(() => AppRun.Field<StackLayout>(page, "basket_list").Children.Count == 1));
                Assert.Equal("В корзине 1 товаров на сумму 250 руб.", AppRun.Field<Label>(page, "Col_tovar").Text);
                // Without delivery types, no delivery cost is shown.
                Assert.False(AppRun.Field<Label>(page, "next_delivery").IsVisible);

                // Offline no server answers; the page opens on what is stored and cannot send.
                ((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = false;
                // link_main is pointed where the test's shop server does not listen, so no request
                // is answered.
                Preferences.Set("link_main", "http://127.0.0.1:9/");
                Repeat(run, order.Id);
                page = run.WaitFor<AddOrders_restart>();
                // Offline, the page shows the no-connection toast and keeps the send button
                // disabled. The basket holds only the stored order's single line.
                Assert.Contains("Нет соединения с интернетом!", CrossToastPopUp.Shown);
                Assert.False(AppRun.Field<Button>(page, "sendOrders").IsEnabled);
                Assert.Equal(new[] { (1041, 1) }, Lines(run));
            }
        }
    }
}
