using Vallaza.BusinessModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vallaza.Services;
using Vallaza;
using Rg.Plugins.Popup.Services;
using System.Threading;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orders_list : ContentPage
    {
        /// <summary>
        /// Menu items keyed by int, moved into the current cart by Buy; the loop there empties this
        /// dictionary each time.
        /// </summary>
        Dictionary<int, BusinessModels.Menu.MenuItem> orderItems =
            new Dictionary<int, BusinessModels.Menu.MenuItem>();
        /// <summary>
        /// Builds the side category list; each category cell raises New_Order when tapped and
        /// OnSwiped when swiped left.
        /// </summary>
        public Orders_list()
        {
            InitializeComponent();
            Categories_List_left.ItemsSource = App.Menu.Categories;
            Categories_List_left.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout main = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                StackLayout stack = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Frame frame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = true,
                    Padding = new Thickness(2),
                    Margin = new Thickness(0.5),
                };
                // The tap is attached to the inner stack, while the swipe is attached to the
                // frame, so the two gestures land on different views.
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += New_Order;

                SwipeGestureRecognizer swipe = new SwipeGestureRecognizer
                {
                    Direction = SwipeDirection.Left
                };
                swipe.Swiped += OnSwiped;

                frame.GestureRecognizers.Add(swipe);
                StackLayout stackLayouth = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                StackLayout stackLayoutv = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                };
                StackLayout stackLayoutmargin = new StackLayout
                {
                    Opacity = 0.8,
                    Style = (Style)(Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"])
                };
                Image image = new Image
                {
                    Source = "basket.png",
                    Style = (Style)(Application.Current.Resources["ButtonNavigationBarImageStyle"]),
                };
                Label label = new Label
                {
                    Text = "",
                    Style = (Style)(Application.Current.Resources["ButtonNavigationBarLabelStyle"])
                };
                // The label is added before the image, so the text sits above the icon inside the
                // cell.
                stackLayoutmargin.Children.Add(label);
                stackLayoutmargin.Children.Add(image);
                stackLayouth.Children.Add(stackLayoutmargin);
                stackLayouth.GestureRecognizers.Add(tap);
                stackLayoutv.Children.Add(stackLayouth);
                stack.Children.Add(stackLayoutv);
                frame.Content = stack;
                main.Children.Add(frame);
                return main;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The refresh command is replaced on every appearance, so only one handler is ever
            // bound to the layout.
            PullToRefreshLayout.RefreshCommand = new Command(() =>
            {
                if (App.Connected)
                {
                    try
                    {
                        PullToRefreshLayout.IsRefreshing = true;
                        PullToRefreshLayout.IsEnabled = false;
                        // The task is not awaited, so the finally block resets IsRefreshing and
                        // IsEnabled as soon as LoadOrders returns control; exceptions raised after
                        // its first await never reach this catch.
                        OnRefreshCommand();
                    }
                    catch (Exception e)
                    {
                        DisplayAlert("ERROR PullToRefresh.RefreshCommand", e.Message, "OK");
                    }
                    finally
                    {
                        PullToRefreshLayout.IsRefreshing = false;
                        PullToRefreshLayout.IsEnabled = true;
                    }
                }
                else
                {
                    DisplayAlert("Ошибка", "Пропало соединение с интернетом", "OK");
                }
            });
            // Reloads the list on each appearance so orders added elsewhere are shown.
            order_list_Load();
        }

        private async Task<bool> OnRefreshCommand()
        {
            await LoadOrders();
            return true;
        }

        private void order_list_Load() => LoadOrders();

        /// <summary>
        /// Shows either the order list or the empty placeholder, never both; the items source is
        /// rebound only when there is at least one order.
        /// </summary>
        private async Task LoadOrders()
        {
            if (App.OrderStory.Count != 0)
            {
                order_list.IsVisible = true;
                Col_order.IsVisible = false;
                BindableLayout.SetItemsSource(order_list, App.OrderStory);
            }
            else
            {
                order_list.IsVisible = false;
                Col_order.IsVisible = true;
            }
        }

        private void GoMenu(object sender, EventArgs e) =>
            App.MenuTab.CurrentPage = App.MenuTab.Children[0];

        /// <summary>
        /// Rebuilds the current cart from orderItems, keyed by MenuItemId; a duplicate MenuItemId
        /// makes Add throw partway through the loop.
        /// </summary>
        private async void Buy(object sender, EventArgs e)
        {
            foreach (var orderItem in App.CurrentCart.OrderItems.Values)
            {
                // The existing items are linked to the cart before the dictionary is cleared.
                orderItem.Order = App.CurrentCart;
            }
            App.CurrentCart.OrderItems.Clear();
            while (orderItems.Count != 0)
            {

                var firstItem = orderItems.First();
                var orderItem = firstItem.Value.ToOrderItem();
                App.CurrentCart.OrderItems.Add(orderItem.MenuItemId, orderItem);
                orderItems.Remove(firstItem.Key);
            }
            // The cart reference is captured now, so the popup command posts this cart even if
            // App.CurrentCart is replaced before confirmation.
            var currentCart = App.CurrentCart;
            await PopupNavigation.Instance.PushAsync(new Warning_Page(new Command(() =>
            {
                // The post runs on its own thread and blocks there, so the UI thread is not held
                // while it waits; the response is not read.
                Thread newThread = new Thread(() =>
                {
                    HttpClient httpClient = new HttpClient();
                    var response = httpClient.PostAsync(
                        "_url/traydelivery/json.php", new StringContent(
                            JsonConvert.SerializeObject(currentCart), null, "application/json")).GetAwaiter().GetResult();
                });
                newThread.Start();
            })));

            // Switches to the first tab without waiting for the popup to be confirmed.
            App.MenuTab.CurrentPage = App.MenuTab.Children[0];
        }

        public void OnSwiped(object sender, EventArgs e)
        {
            //обработка свайпа улево для удаления блюда из заказа

            var swiped = App.CurrentCart.OrderItems.FirstOrDefault(x => x.Value == (sender as BindableObject)?.BindingContext);
            // FirstOrDefault on a dictionary yields a default pair with a null Value when nothing
            // matches, so only a real match is removed.
            if (swiped.Value != null)
            {
                App.CurrentCart.OrderItems.Remove(swiped.Key);
            }

            order_list_Load();

            // The visibility here follows the cart count, while order_list_Load follows the order
            // history count, so these lines override the state it just set.
            if (App.CurrentCart.OrderItems.Count == 0)
            {
                order_list.IsVisible = false;
                Col_order.IsVisible = true;
            }
            else
            {
                order_list.IsVisible = true;
                Col_order.IsVisible = false;
                order_list_Load();
            }
        }


        private async void New_Order(object sender, EventArgs e)
        {
            if (App.Connected)
            {
                await PopupNavigation.Instance.PushAsync(new New_order_popup(new Command((item) =>
                   {
                       if (item is BusinessModels.OrderStory orderStory)
                       {
                           // A new order is put at index 0 so the history shows the newest first.
                           App.OrderStory.Insert(0, orderStory);
                       }
                       order_list_Load();
                   })));
            }
            else
            {
                // The toast payload is the message plus a number whose meaning is defined by the
                // "Toast" subscriber.
                MessagingCenter.Send(App.Current, "Toast", new Object[] { "Пропало соединение с интернетом", 2 });
            }
        }

        private async void Called(object sender, EventArgs e)
        {
            // The command passed in does nothing, so closing the popup has no effect on this page.
            await PopupNavigation.Instance.PushAsync(new Popup_Call_To_Restaurant(new Command((item) => { }), App.Restaurants));
        }
    }
}
