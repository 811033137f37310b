/*
 * These xUnit tests drive the orders list through an AppRun session. Orders are placed from the
 * basket, read back as cards in the list, checked against the local database through run.Db, and
 * refreshed after the server's Shop state is changed. The helpers work together: Card waits for a
 * card bound to an order id, Named picks a button on that card, Texts collects its label texts,
 * and Refresh runs the pull-to-refresh command.
 */
using System.Collections.Generic;
using System.Linq;
using Refractored.XamForms.PullToRefresh;
using Vallaza.ViewsPage;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Vallaza.Tests
{
    public class OrdersTests
    {
        /// <summary>
        /// A label's Text can be null, so callers that search these texts check for null before
        /// calling Contains.
        /// </summary>
        static List<string> Texts(Element view) => AppRun.All<Label>(view).Select(l => l.Text).ToList();

        /// <summary>
        /// The order's card, once the list shows it.
        /// </summary>
        internal static View Card(Orders_list page, int orderId)
        {
            // The list fills in asynchronously, so the Android looper is run for up to 15 seconds
            // until a child bound to this order id appears. The cast throws if any child's
            // BindingContext is not an Orders.
            var list = AppRun.Field<FlexLayout>(page, "order_list");
            Assert.True(Android.OS.Looper.RunUntil(() => list.Children.Any(c => ((Orders)c.BindingContext).Order_id == orderId), System.TimeSpan.FromSeconds(15)));
            // Single throws if two cards carry the same order id.
            return list.Children.Single(c => ((Orders)c.BindingContext).Order_id == orderId);
        }

        /// <summary>
        /// Single makes a missing button or two buttons with the same text on one card fail the
        /// test.
        /// </summary>
        static Button Named(View card, string text) => AppRun.All<Button>(card).Single(b => b.Text == text);

        static void Refresh(AppRun run, Orders_list page)
        {
            // The bound command is executed with a null parameter instead of a pull gesture, and
            // Settle then lets the refresh work run.
            AppRun.Field<PullToRefreshLayout>(page, "PullToRefreshLayout").RefreshCommand.Execute(null);
            run.Settle();
        }

        [Fact]
        public void Orders_list_shows_the_stored_orders_or_the_no_orders_panel()
        {
            using (var run = AppRun.Start())
            {
                var page = run.Open<Orders_list>(9);
                // A home tap's highlight is reset once, a second after that tap.
                var home = AppRun.Field<StackLayout>(page, "stckHome");
                AppRun.Tap(home);
                // The 2.5-second wait lets the first tap's reset pass, so the second tap starts
                // from a fresh state.
                run.Settle(2.5);
                AppRun.Tap(home);
                // At 0.7 seconds the reset has not happened yet and the highlight is still at 1.
                // After 0.6 more seconds, 1.3 seconds in total, it is back at 0.8.
                run.Settle(0.7);
                Assert.Equal(1, home.Opacity);
                run.Settle(0.6);
                Assert.Equal(0.8, home.Opacity);
                // With no stored orders, the empty panel is shown and the list is hidden.
                var empty = AppRun.Field<StackLayout>(page, "Col_order");
                Assert.True(empty.IsVisible);
                Assert.False(AppRun.Field<FlexLayout>(page, "order_list").IsVisible);

                run.AddToBasket(11, 101, 1011, 2);
                var order = run.PlaceOrder();
                run.WaitFor<Orders_list>();
                var card = Card(page, order.Id);
                Assert.False(empty.IsVisible);
                var texts = Texts(card);
                Assert.Contains(order.Id.ToString(), texts);
                Assert.Contains("Новый", texts);
                // The texts are joined because the stored date only has to appear somewhere across
                // the card's labels.
                Assert.Contains(run.Db<Orders>("select * from orders").Single().Date_add, string.Join(" ", texts));
                // These are substring matches, so any label containing the digit 2 or the text 900
                // satisfies them.
                Assert.Contains(texts, t => t != null && t.Contains("2"));
                Assert.Contains(texts, t => t != null && t.Contains("900"));

                run.Open<Menu_main>(0);
                // Rows are deleted while another page is shown, and the list is then opened again
                // so it reloads from the emptied table.
                run.Db<Orders>("delete from orders");
                page = run.Open<Orders_list>(9);
                Assert.True(empty.IsVisible);
                // The empty panel must hold exactly one button, and it leads back to the menu.
                AppRun.Click(AppRun.All<Button>(empty).Single());
                run.WaitFor<Menu_main>();
            }
        }

        [Fact]
        public void Refreshing_the_list_asks_the_server_for_the_status_of_open_orders_and_payments()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(3, 104, 1041, 1);
                var paid = run.PlaceOrder();
                run.AddToBasket(3, 104, 1041, 1);
                var unpaid = run.PlaceOrder();
                var page = run.WaitFor<Orders_list>();

                page = run.Open<Orders_list>(9);
                // Starting an online payment for the second order creates one payment, which shows
                // as pending both on the server and in the local table.
                AppRun.Click(Named(Card(page, unpaid.Id), "Оплатить Онлайн"));
                run.WaitFor<PaymentView>();
                var payment = run.Server.Shop.Payments.Single();
                Assert.Equal("pending", run.Db<Payment>("select * from payment").Single().Status);

                // The changes to the server's order and payment are made while holding the lock on
                // the Shop object, so they are serialised with other code that locks the same
                // object.
                lock (run.Server.Shop)
                {
                    paid.Status = "Принят";
                    paid.Paid = true;
                    payment.Status = "canceled";
                    payment.StatusText = "Отменен";
                }
                page = run.Open<Orders_list>(9);
                Refresh(run, page);
                // After a refresh, the local payment row takes the server's canceled status and
                // its status text.
                Assert.True(run.RunUntil(() => run.Db<Payment>("select * from payment").Single().Status == "canceled"));
                Assert.Equal("Отменен", run.Db<Payment>("select * from payment").Single().Status_text);
                var stored = run.Db<Orders>("select * from orders where order_id=?", paid.Id).Single();
                // Stored tuple of order status and payment status, expected after the server
                // marked the order accepted and paid.
                Assert.Equal(("Принят", "Оплачен"), (stored.Status, stored.Status_payment));
                // The card texts are checked only after a second refresh, once the database
                // already holds the new values.
                Refresh(run, page);
                Assert.True(run.RunUntil(() => Texts(Card(page, paid.Id)).Contains("Оплачен") && Texts(Card(page, paid.Id)).Contains("Принят")));
            }
        }

        [Fact]
        public void An_orders_number_or_its_view_button_opens_its_lines_and_details()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(11, 101, 1011, 2);
                run.AddToBasket(3, 104, 1041, 1);
                var order = run.PlaceOrder(comment: "Позвонить за час");
                var page = run.WaitFor<Orders_list>();
                var number = AppRun.All<Label>(Card(page, order.Id)).Single(l => l.Text == order.Id.ToString());
                AppRun.Tap(number);
                // Route 0 reaches the details by tapping the order number label, and route 1
                // reaches them through the view button clicked at the end of the first pass.
                for (int route = 0; route < 2; route++)
                {
                    var view = run.WaitFor<View_Orders>();
                    var lines = AppRun.Items<Basket_views>(AppRun.Field<CollectionView>(view, "basket_list"));
                    // The line tuples are sorted so the order the collection returns them in does
                    // not matter.
                    Assert.Equal(new[] { (1011, 2, 350), (1041, 1, 250) }, lines.Select(l => (l.Variants, l.Count, l.Price)).OrderBy(l => l));
                    // The header counts 2 + 1 = 3 items and sums 2 × 350 + 1 × 250 = 950.
                    Assert.Equal("В корзине 3 товаров на сумму 950р", AppRun.Field<Label>(view, "Col_tovar").Text);
                    Assert.Equal(("Пётр", "+7(999)765-43-21", "ул. Мира, 1", "Позвонить за час"),
                        (AppRun.Field<Entry>(view, "CName").Text, AppRun.Field<Entry>(view, "CContact").Text, AppRun.Field<Entry>(view, "CStreet").Text, AppRun.Field<Entry>(view, "CComents").Text));
                    page = run.Open<Orders_list>(9);
                    AppRun.Click(Named(Card(page, order.Id), "Просмотреть"));
                }
            }
        }

        [Fact]
        public void Paying_online_from_the_list_opens_the_payment_and_a_server_error_stays()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(3, 104, 1041, 1);
                var first = run.PlaceOrder();
                run.AddToBasket(3, 104, 1041, 1);
                var second = run.PlaceOrder();
                var page = run.WaitFor<Orders_list>();
                AppRun.Click(Named(Card(page, first.Id), "Оплатить Онлайн"));
                run.WaitFor<PaymentView>();
                // The payment the server created belongs to the first order, the one whose card
                // was clicked.
                Assert.Equal(first.Id, run.Server.Shop.Payments.Single().OrderId);
                run.Pay();
                run.WaitFor<Orders_list>();
                Assert.True(first.Paid);

                // Removing the second order from the server makes payment creation for it fail.
                lock (run.Server.Shop)
                    run.Server.Shop.Orders.Remove(second);
                page = run.Open<Orders_list>(9);
                AppRun.Click(Named(Card(page, second.Id), "Оплатить Онлайн"));
                // Platform here is the Android platform alias imported at the top of the file.
                Assert.True(run.RunUntil(() => Platform.Alerts.Any(a => a.Title == "Ошибка при создании платежа")));
                run.Settle();
                Assert.NotNull(run.Shown<Orders_list>());
                // The failed attempt leaves the server with only the first order's payment.
                Assert.Single(run.Server.Shop.Payments);
            }
        }

        [Fact]
        public void Paying_online_at_checkout_ends_on_the_orders_list_with_the_order_paid()
        {
            using (var run = AppRun.Start())
            {
                run.AddToBasket(11, 101, 1011, 1);
                var loaded = new List<string>();
                // The handler is attached before the order is placed so it is already in place
                // when the PaymentView appears. It records every URL the page's web view navigates
                // to.
                Application.Current.PageAppearing += (sender, appeared) =>
                {
                    if (appeared is PaymentView view)
                        AppRun.Field<WebView>(view, "webs").Navigated += (s, e) => loaded.Add(e.Url);
                };
                var order = run.PlaceOrder(payOnline: true);
                var payment = run.WaitFor<PaymentView>();
                var started = run.Server.Shop.Payments.Single();
                // The bank's page shown alone pays nothing.
                Assert.True(run.RunUntil(() => loaded.Contains(started.ConfirmationUrl)));
                run.Settle();
                // Loading the confirmation page alone neither leaves the payment page, nor changes
                // the payment status, nor marks the order paid.
                Assert.Same(payment, run.Shown<PaymentView>());
                Assert.Equal("pending", started.Status);
                Assert.False(order.Paid);

                run.Pay();
                var page = run.WaitFor<Orders_list>();
                // Exactly two navigations are expected, in order: the confirmation page, then the
                // return URL reached after paying.
                Assert.Equal(new[] { started.ConfirmationUrl, started.ReturnUrl }, loaded);
                Assert.Equal("succeeded", started.Status);
                Assert.True(order.Paid);
                Assert.True(run.RunUntil(() => run.Db<Orders>("select * from orders").Single().Status_payment == "Оплачен"));
                Refresh(run, page);
                Assert.True(run.RunUntil(() => Texts(Card(page, order.Id)).Contains("Оплачен")));
                // The online pay button is still on the paid card but hidden.
                Assert.False(Named(Card(page, order.Id), "Оплатить Онлайн").IsVisible);
            }
        }
    }
}
