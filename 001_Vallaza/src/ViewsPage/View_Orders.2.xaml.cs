namespace Vallaza.ViewsPage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Vallaza.Services;
    using Vallaza.Models;
    using Vallaza.Controls;
    using FFImageLoading.Forms;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Vallaza.Utils;

    public partial class View_Orders : ContentPage
    {
        private View_Menu _Menu;

        private View_Orders_Detail _Orders;

        private View_Events _Events;

        private View_BasketList _BasketList;

        private View_Сamera _Cam;

        private InfoService infoService;

        private MenuService menuService;

        private View_Orders nView_orders;

        private Label Col_tovar;

        private CollectionView basket_list;

        private CustomEntry CName;

        private CustomEntry CContact;

        private CustomEntry CStreet;

        private CustomEntry CComents;

        private StackLayout stckHome;

        private Image imgHome;

        private StackLayout stckOrders;

        private Image imgAlarm;

        private StackLayout stckIvents;

        private Image imgCamera;

        private StackLayout stckBascket;

        private Image imgSettings;

        private ContentView FilterOverlay;

        private Label FilterText;

        private CollectionView Categories_List_left;

        public View_Orders()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Both subscriptions are made on every appearance. Only NewMenu_OrdersRest is removed
            // on disappearing.
            MessagingCenter.Subscribe<ClientServer, String>(this, "NewMenu_OrdersRest", async (message, value) => Navigation.PushAsync(_Orders = new View_Orders_Detail(value)));
            MessagingCenter.Subscribe<View_BasketList, Dictionary<string, bool>>(this, "MessIn_basket_count", (message, mg) => IcoEnable(mg));
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<ClientServer, String>(this, "NewMenu_OrdersRest");
            base.OnDisappearing();
        }

        private bool TimerNotification()
        {
            // The flag is cleared before refreshing, so one raised flag triggers one refresh.
            if (TimeService.Refresh)
            {
                TimeService.Refresh = false;
                RefreshOrders();
            }
            // The returned value comes from TimerStop, not from whether a refresh happened.
            return TimeService.TimerStop;
        }

        private void ClosePopupFilter()
        {
            // The overlay is hidden only after the fade-out finishes, so it stays visible while it
            // fades.
            AnimationExtensions.FadeTo(FilterOverlay, 0, 250).ContinueWith((t) =>
            {
                FilterOverlay.IsVisible = false;
            });
        }

        private void OpenPopupFilter()
        {
            // The overlay is made visible before fading in, so the fade is seen.
            FilterOverlay.IsVisible = true;
            AnimationExtensions.FadeTo(FilterOverlay, 1, 250);
        }

        private async void OnItemSelected_list(object sender, SelectionChangedEventArgs e)
        {
            Category_item category;
            category = e.CurrentSelection.FirstOrDefault() as Category_item;
            if (category == null)
                return;

            // category.Id_cat serves as an index into CategoryItems, not as a key.
            string Id_Cat = DataModel.Menu_data.CategoryItems[category.Id_cat].Category_Id;
            await Navigation.PushAsync(_Menu = new View_Menu(Id_Cat));
            ClosePopupFilter();
        }

        private async void OnItem_category_Click(object sender, EventArgs e)
        {
            string Id_cat = ((sender as Grid).BindingContext as Basket_item_order).Id_cat;
            Category_item category = new Category_item
            {
                Category_NameRu = DataModel.Menu_data.CategoryDictionary[Id_cat].Category_NameRu,
                Category_NameEn = DataModel.Menu_data.CategoryDictionary[Id_cat].Category_NameEn,
                Id_cat = Id_cat
            };
            // The selection is cleared before navigating and set again afterwards, so the same
            // category can be assigned anew.
            Categories_List_left.SelectedItem = null;
            await Navigation.PushAsync(new View_Menu(Id_cat));
            Categories_List_left.SelectedItem = category;
        }

        private async void Click_stckHome(object sender, System.EventArgs e)
        {
            Login();
            await Navigation.PopToRootAsync();
        }

        private async void Click_stckOrders(object sender, System.EventArgs e)
        {
            RefreshOrders();
        }

        private async void Click_stckIvents(object sender, System.EventArgs e)
        {
            // The registration page opens when the user code is null or has no non-space
            // characters.
            if (DataModel.Kod_user == null || DataModel.Kod_user.LengthWithoutSpaces() == 0)
                await Navigation.PushAsync(new View_Resistration());
            else
                await Navigation.PushAsync(_Events = new View_Events());
        }

        private async void Click_stckBascket(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(_BasketList = new View_BasketList());
        }

        private async void Click_stckSettings(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(_Cam = new View_Сamera());
        }

        private void IcoEnable(Dictionary<string, bool> mg)
        {
            DataModel.IcoEnable = mg;

            imgHome.IsEnabled = mg["imgHome"];
            // The other three icons are enabled only while imgHome is enabled. All four keys must
            // be present in mg, otherwise the dictionary indexer throws. Here imgAlarm is the
            // orders button, imgCamera is promotions and imgSettings is the basket.
            imgAlarm.IsEnabled = mg["imgHome"] && mg["imgAlarm"];
            imgCamera.IsEnabled = mg["imgHome"] && mg["imgCamera"];
            imgSettings.IsEnabled = mg["imgHome"] && mg["imgSettings"];
        }

        private async void OnSwiped(object sender, EventArgs e)
        {
            ClosePopupFilter();
        }

        private void OnSwiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Left:
                    ClosePopupFilter();
                    break;
            }
        }

        private void FilterCategory_Clicked(object sender, EventArgs e)
        {
            OpenPopupFilter();
        }

        private void Click_orders_buttom_restart(object sender, EventArgs e)
        {
            int idx = -1;
            int auto_cat = -1;
            // idx is the position in selected_items and is reused as an index into CategoryItems,
            // so both lists are taken to be in the same order.
            foreach (Selected_item item in DataModel.StaticMainPage.selected_items)
            {
                idx++;
                // A selected item whose product is no longer shown (View is false) is unselected
                // in both the database and memory.
                if (item.IsSelected && !DataModel.StaticMainPage.TovarOnCategoryItems[item.NameTovar].View)
                {
                    DataService.dbUpdateSelect(item.NameTovar, false);
                    item.IsSelected = false;
                    // Only the last such position is kept. With hits at 2 and 5, only category 5
                    // gets its UpdateBaket refreshed.
                    auto_cat = idx;
                }
            }

            // A fresh Guid always differs from the old value, which forces listeners of
            // UpdateBaket to react.
            if (auto_cat >= 0)
                DataModel.Menu_data.CategoryItems[auto_cat].UpdateBaket = Guid.NewGuid();

            // The order date is checked before the old items are added back to the basket.
            DataModel.Check_dataModif(DataModel.Order_id_date);

            // Order_detail must be a Basket_item_order array. The as-cast gives null for any other
            // type, and the loop then throws.
            foreach (var item in (Order_detail as Basket_item_order[]))
            {
                DataModel.AddItemBasket(item);
                // Marks the entry as selected first, then stores its count.
                DataService.dbUpdateSelect(item.Category_Id, true);
                DataService.dbUpdateSelect(item.Category_Id, item.Count);
            }

            Navigation.PushAsync(_BasketList = new View_BasketList());
        }

        private void Close_Click(object sender, EventArgs e)
        {
            CloseSalon(null, null);
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// The image is returned through the out parameter so IcoEnable can enable or disable it
        /// later.
        /// </summary>
        private StackLayout CreateNavigationButton(string icon, string text, out Image image)
        {
            image = new Image
            {
                Source = icon,
                Margin = new Thickness(0, 10, 0, 10),
                Style = GetResource<Style>("ButtonNavigationBarImageStyle")
            };
            return new StackLayout
            {
                Opacity = 0.8,
                Style = GetResource<Style>("ButtonNavigationBarStackLayoutStyle"),
                Children =
                {
                    image,
                    new Label
                    {
                        Text = text,
                        Style = GetResource<Style>("ButtonNavigationBarLabelStyle")
                    }
                }
            };
        }

        /// <summary>
        /// The page is built in code. Both lists bind ItemsSource to ".", so each uses its
        /// BindingContext as the item source.
        /// </summary>
        private void InitializeComponent()
        {
            nView_orders = this;

            // Заголовок страницы
            var titleLabel = new Label
            {
                Text = "Просмотр заказа",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = GetResource<Color>("Title_color"),
                FontAttributes = FontAttributes.Bold
            };
            NavigationPage.SetTitleView(this, titleLabel);

            Col_tovar = new Label
            {
                FontFamily = "Lobster",
                Text = "Заказ включает ",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 10, 0, 0),
                Children = { Col_tovar }
            };

            // Подвал списка: повтор заказа и данные клиента
            var repeatButton = new Button
            {
                FontFamily = "Lobster",
                Text = "Повторить заказ",
                WidthRequest = 20,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                HeightRequest = 50,
                Margin = new Thickness(15),
                Padding = new Thickness(10, 0, 10, 0),
                CornerRadius = 20,
                BackgroundColor = GetResource<Color>("Button_Orange_back")
            };
            repeatButton.SetBinding(Button.CommandParameterProperty, "Order_id");
            repeatButton.Clicked += Click_orders_buttom_restart;
            repeatButton.TextColor = GetResource<Color>("Button_Orange_text");

            var personalLabel = new Label
            {
                FontFamily = "Lobster",
                Margin = new Thickness(5, 0, 0, 0),
                Text = "Личные данные:",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            CName = new CustomEntry
            {
                IsEnabled = false,
                Margin = new Thickness(10, 18, 5, 10),
                TextColor = GetResource<Color>("Button_Orange_back")
            };
            var nameGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                Children =
                {
                    new Frame
                    {
                        HasShadow = false,
                        CornerRadius = 15,
                        Margin = new Thickness(20, 5, 15, 5),
                        Padding = new Thickness(2),
                        BackgroundColor = Color.FromRgba(204, 17, 204, 17)
                    },
                    new Frame
                    {
                        IsClippedToBounds = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BorderColor = GetResource<Color>("Border_color"),
                        CornerRadius = 15,
                        BackgroundColor = Color.White
                    },
                    new Label
                    {
                        FontFamily = "Lobster",
                        Text = "Имя:",
                        Margin = new Thickness(20, 0, 0, 0),
                        TextColor = Color.Black
                    },
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Children = { CName }
                    }
                }
            };

            CContact = new CustomEntry
            {
                IsEnabled = false,
                Margin = new Thickness(10, 18, 5, 10),
                TextColor = Color.Black
            };
            var contactGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                Children =
                {
                    new Frame
                    {
                        HasShadow = false,
                        CornerRadius = 15,
                        Margin = new Thickness(20, 5, 15, 5),
                        Padding = new Thickness(2)
                    },
                    new Frame
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BorderColor = GetResource<Color>("Border_color"),
                        CornerRadius = 15,
                        BackgroundColor = Color.White
                    },
                    new Label
                    {
                        FontFamily = "Lobster",
                        Text = "Телефон:",
                        Margin = new Thickness(20, 0, 0, 0),
                        TextColor = Color.Black
                    },
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Children = { CContact }
                    }
                }
            };

            var addressLabel = new Label
            {
                FontFamily = "Lobster",
                Text = "Адрес:",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            CStreet = new CustomEntry
            {
                IsEnabled = false,
                Margin = new Thickness(10, 18, 5, 10),
                TextColor = GetResource<Color>("Button_Orange_back")
            };
            var streetGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                Children =
                {
                    new Frame
                    {
                        HasShadow = false,
                        CornerRadius = 15,
                        Padding = new Thickness(2),
                        BackgroundColor = Color.FromRgba(204, 17, 204, 17)
                    },
                    new Frame
                    {
                        IsClippedToBounds = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BorderColor = GetResource<Color>("Border_color"),
                        CornerRadius = 15,
                        BackgroundColor = Color.White
                    },
                    new Label
                    {
                        FontFamily = "Lobster",
                        Text = "Адрес:",
                        Margin = new Thickness(20, 0, 0, 0),
                        TextColor = Color.Black
                    },
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Children = { CStreet }
                    }
                }
            };

            var extraLabel = new Label
            {
                FontFamily = "Lobster",
                Text = "Дополнительно:",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            CComents = new CustomEntry
            {
                IsEnabled = false,
                Margin = new Thickness(10, 18, 5, 10),
                HeightRequest = 100,
                TextColor = GetResource<Color>("Button_Orange_back")
            };
            var commentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                Children =
                {
                    new Frame
                    {
                        HasShadow = false,
                        CornerRadius = 15,
                        Padding = new Thickness(2),
                        BackgroundColor = Color.FromRgba(204, 17, 204, 17)
                    },
                    new Frame
                    {
                        IsClippedToBounds = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BorderColor = GetResource<Color>("Border_color"),
                        CornerRadius = 15,
                        BackgroundColor = Color.White
                    },
                    new Label
                    {
                        FontFamily = "Lobster",
                        Text = "Комментарий:",
                        Margin = new Thickness(20, 0, 0, 0),
                        TextColor = Color.Black
                    },
                    new StackLayout
                    {
                        Padding = new Thickness(5),
                        Children = { CComents }
                    }
                }
            };

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15, 15, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    repeatButton,
                    personalLabel,
                    nameGrid,
                    contactGrid,
                    addressLabel,
                    streetGrid,
                    new StackLayout { Orientation = StackOrientation.Horizontal },
                    extraLabel,
                    commentGrid
                }
            };

            // Состав заказа
            basket_list = new CollectionView
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(5, 5, 5, 0),
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 2 },
                ItemTemplate = new DataTemplate(CreateOrderItemView),
                Footer = footerLayout
            };
            basket_list.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));

            var listLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { basket_list }
            };

            // Нижняя панель навигации
            stckHome = CreateNavigationButton("home.png", "Меню", out imgHome);
            stckOrders = CreateNavigationButton("orders.png", "Заказы", out imgAlarm);
            stckIvents = CreateNavigationButton("ivent.png", "Акции", out imgCamera);
            stckBascket = CreateNavigationButton("korz.png", "Корзина", out imgSettings);

            var navigationBar = new StackLayout
            {
                BackgroundColor = GetResource<Color>("Background_menu_footer"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { stckHome, stckOrders, stckIvents, stckBascket }
            };
            AbsoluteLayout.SetLayoutBounds(navigationBar, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(navigationBar, AbsoluteLayoutFlags.All);

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { headerLayout, listLayout, navigationBar }
            };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            // Выдвижной список категорий
            FilterText = new Label
            {
                Text = "Наше меню",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White,
                Margin = new Thickness(20, 10, 0, 0),
                FontAttributes = FontAttributes.Bold
            };

            Categories_List_left = new CollectionView
            {
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView,
                VerticalOptions = LayoutOptions.StartAndExpand,
                SelectedItem = "OnItemSelected_list",
                SelectionMode = SelectionMode.None,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = new Thickness(0),
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    SnapPointsAlignment = SnapPointsAlignment.Center,
                    SnapPointsType = SnapPointsType.Mandatory,
                    ItemSpacing = 5
                },
                ItemTemplate = new DataTemplate(CreateCategoryItemView)
            };
            AbsoluteLayout.SetLayoutBounds(Categories_List_left, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Categories_List_left, AbsoluteLayoutFlags.All);
            Categories_List_left.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));

            var filterFrame = new Frame
            {
                Margin = new Thickness(0, 0, 100, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false,
                BackgroundColor = GetResource<Color>("Background_menu_footer"),
                Content = new StackLayout
                {
                    Children = { FilterText, Categories_List_left }
                }
            };

            var overlayTap = new TapGestureRecognizer();
            overlayTap.Tapped += OnSwiped;
            var overlaySwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            overlaySwipe.Swiped += OnSwiped;

            FilterOverlay = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent,
                Content = filterFrame
            };
            AbsoluteLayout.SetLayoutBounds(FilterOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(FilterOverlay, AbsoluteLayoutFlags.All);
            FilterOverlay.GestureRecognizers.Add(overlayTap);
            FilterOverlay.GestureRecognizers.Add(overlaySwipe);

            var absoluteLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Children = { mainLayout, FilterOverlay }
            };

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Children = { absoluteLayout }
            };

            var menuItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                IconImageSource = "caled.png",
                Text = "+",
                Priority = 0
            };
            menuItem.Clicked += Called;
            ToolbarItems.Add(menuItem);
        }
    }
}
