/*
 * Builds the order-view page entirely in code. A CollectionView lists the order lines, each shown
 * as a card, and its footer holds a repeat-order button and read-only customer fields. A bottom
 * navigation bar follows, and a hidden category panel sits on top in an AbsoluteLayout. Both lists
 * take the page's BindingContext itself as their items source. Colours, styles and the image URL
 * pattern come from application resources. Clicks, taps, swipes and image loading are routed to
 * handler methods on this page.
 */
namespace Vallaza.ViewsPage
{
    using System;
    using Vallaza.Controls;
    using FFImageLoading.Forms;
    using Xamarin.Forms;

    public partial class View_Orders : ContentPage
    {
        /// <summary>
        /// Set to the page itself at the start of InitializeComponent.
        /// </summary>
        private View_Orders nView_orders;

        /// <summary>
        /// Header label whose initial text ends with a space.
        /// </summary>
        private Label Col_tovar;

        /// <summary>
        /// Lists the order lines, with the customer-details footer scrolling after them.
        /// </summary>
        private CollectionView basket_list;

        /// <summary>
        /// CName, CContact, CStreet and CComents are created disabled, so they only display values.
        /// </summary>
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

        /// <summary>
        /// Hidden at start. A tap or a left swipe on it calls OnSwiped.
        /// </summary>
        private ContentView FilterOverlay;

        private Label FilterText;

        private CollectionView Categories_List_left;

        /// <summary>
        /// Looks the key up in Application.Current.Resources and casts it to T. A missing key or a
        /// value of another type throws instead of returning a default.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns the stacked icon and caption, and hands the icon back through the out parameter
        /// so the caller can keep a field for it.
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
        /// The card of one order line: picture, title, description, bonus points, price and count.
        /// </summary>
        private object CreateOrderItemView()
        {
            // Uses FFImageLoading's CachedImage so that both memory and disk caches are used, and
            // shows image_clock while the image loads.
            var image = new CachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = 120,
                WidthRequest = 150,
                VerticalOptions = LayoutOptions.Start,
                LoadingPlaceholder = "image_clock",
                CacheType = FFImageLoading.Cache.CacheType.All,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // The platform-specific Url_product resource is a format string. The bound
            // Images_one.Filename is placed into its {0} slot to form the source, so a filename
            // "a.jpg" fills that slot.
            image.SetBinding(CachedImage.SourceProperty, new Binding("Images_one.Filename", stringFormat: GetResource<OnPlatform<string>>("Url_product")));
            // Finish and DownloadStarted are raised by FFImageLoading around each load and are
            // handled by ImageWave_Finish and ImageWave_DownloadStarted.
            image.Finish += ImageWave_Finish;
            image.DownloadStarted += ImageWave_DownloadStarted;

            var title = new Label { FontFamily = "Lobster", TextColor = Color.Black, Opacity = 3, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, "Meta_title");
            // TextType.Html makes the label render Body as HTML markup rather than plain text.
            var body = new Label { FontFamily = "Lobster", VerticalOptions = LayoutOptions.FillAndExpand, TextType = TextType.Html, TextColor = Color.FromHex("#1C1C1C"), Opacity = 3, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            body.SetBinding(Label.TextProperty, "Body");

            var cash = new Label { FontFamily = "Lobster", TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.Transparent, Opacity = 0.9, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Padding = new Thickness(5, 0, 0, 0), FontAttributes = FontAttributes.Bold };
            cash.SetBinding(Label.TextProperty, new Binding("Cash", stringFormat: "{0}"));
            var bonus = new Image { Source = "bonus", WidthRequest = 20, HorizontalOptions = LayoutOptions.End };
            // When the Cash binding produces an empty formatted string, this trigger hides the
            // bonus icon, so no icon shows beside a missing amount.
            var noCash = new DataTrigger(typeof(Image)) { Binding = new Binding("Cash", stringFormat: "{0}"), Value = "" };
            noCash.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            bonus.Triggers.Add(noCash);

            var price = new Label { FontFamily = "Lobster", TextColor = Color.Black, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Opacity = 3, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold };
            // A Price of 250 is shown as "250 руб.".
            price.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0} руб."));
            var count = new Label { FontFamily = "Lobster", TextColor = Color.Black, Padding = new Thickness(5), HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            // A Count of 3 is shown as "3 шт.".
            count.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0} шт."));

            var lines = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
                Children =
                {
                    new StackLayout
                    {
                        // Top row of the card: the picture on the left, and the title and body
                        // stacked on the right.
                        Padding = new Thickness(10),
                        BackgroundColor = Color.White,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame { BackgroundColor = Color.White, CornerRadius = 2, IsClippedToBounds = true, HasShadow = false, Padding = new Thickness(0), Content = image },
                            new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 150, Opacity = 0.7, Padding = new Thickness(5), Children = { title, body } }
                        }
                    },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 0), Children = { cash, bonus } },
                    new BoxView { Margin = new Thickness(10, 0, 10, 0), HorizontalOptions = LayoutOptions.Fill, Color = GetResource<Color>("Border_color"), HeightRequest = 1 },
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Opacity = 0.7,
                        Padding = new Thickness(10, 0, 10, 0),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            price,
                            new Frame
                            {
                                CornerRadius = 15, IsClippedToBounds = true, HasShadow = false, HorizontalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.LightGray, Padding = new Thickness(0),
                                Content = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.LightGray, Padding = new Thickness(0), Margin = new Thickness(0), Orientation = StackOrientation.Horizontal, Children = { count } }
                            }
                        }
                    }
                }
            };
            // The card sits inside two nested clipped frames with small corner radii, giving a
            // rounded white tile with a 1-unit margin.
            return new StackLayout
            {
                BackgroundColor = Color.White,
                Children =
                {
                    new Frame
                    {
                        BackgroundColor = Color.White, CornerRadius = 2, IsClippedToBounds = true, Margin = new Thickness(1), Padding = new Thickness(0),
                        Content = new Frame { BackgroundColor = Color.White, CornerRadius = 4, IsClippedToBounds = true, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0), Content = lines }
                    }
                }
            };
        }

        /// <summary>
        /// The item of the category panel.
        /// </summary>
        private object CreateCategoryItemView() => new CategoryItemTemplate { root = this }.LoadDataTemplate();

        /// <summary>
        /// Builds the whole tree in order: the title view, the header, the list with its footer,
        /// and the navigation bar, all placed in mainLayout. The category overlay is then added
        /// after mainLayout in the same AbsoluteLayout, so it is drawn above the page when shown.
        /// Its frame's right margin of 100 leaves a strip uncovered by the panel, and taps anywhere
        /// on the overlay reach OnSwiped. The repeat button passes the bound Order_id as
        /// CommandParameter and calls Click_orders_buttom_restart. The toolbar item calls Called.
        /// </summary>
        private void InitializeComponent()
        {
            nView_orders = this;

            // Заголовок страницы
            var titleLabel = new Label
            {
                Text = "Просмотр заказа",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = GetResource<OnPlatform<Color>>("Title_color"),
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
