/*
 * Builds the product page in code: a hidden child-category strip, the product list and a four-tab
 * footer, all inside an AbsoluteLayout. A hidden left category panel lies over them, and a tap or
 * left swipe on it calls OnSwiped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    public partial class Product_view : ContentPage
    {
        Product_view nProduct_view;
        CollectionView children_view;
        CollectionView Categories_List2;
        StackLayout stckHome;
        Image imgHome;
        StackLayout stckOrders;
        Image imgAlarm;
        StackLayout stckIvents;
        Image imgCamera;
        StackLayout stckBascket;
        Image imgSettings;
        ContentView FilterOverlay;
        Label FilterText;
        CollectionView Categories_List_left;

        #region InitializeComponent
        private void InitializeComponent()
        {
            nProduct_view = this;

            var titleLabel = new Label
            {
                Text = "Меню",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)(OnPlatform<Color>)Application.Current.Resources["Title_color"],
                FontAttributes = FontAttributes.Bold
            };
            NavigationPage.SetTitleView(this, titleLabel);

            var rootStack = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var absolute = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainStack = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            /************ подкатегории *************/
            children_view = new CollectionView
            {
                HeightRequest = 35,
                IsVisible = false,
                Margin = new Thickness(5)
            };
            children_view.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));
            children_view.ItemTemplate = LoadChildrenTemplate();
            children_view.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Horizontal)
            {
                Span = 1,
                HorizontalItemSpacing = 5,
                VerticalItemSpacing = 5
            };
            mainStack.Children.Add(children_view);

            /************ категории *************/
            Categories_List2 = new CollectionView
            {
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = SelectionMode.None
            };
            Categories_List2.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));
            Categories_List2.Margin = new Thickness(5, 2, 5, 0);
            Categories_List2.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                ItemSpacing = 2
            };
            Categories_List2.ItemTemplate = new DataTemplate(LoadProductTemplate);
            mainStack.Children.Add(Categories_List2);

            /************ нижнее меню *************/
            var footer = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["Background_menu_footer"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            AbsoluteLayout.SetLayoutBounds(footer, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(footer, AbsoluteLayoutFlags.All);

            stckHome = new StackLayout
            {
                Opacity = 0.8,
                Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"]
            };
            imgHome = new Image
            {
                Source = "home.png",
                Margin = new Thickness(0, 10, 0, 10),
                Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
            };
            stckHome.Children.Add(imgHome);
            stckHome.Children.Add(new Label
            {
                Text = "Меню",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"]
            });
            footer.Children.Add(stckHome);

            stckOrders = new StackLayout
            {
                Opacity = 0.8,
                Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"]
            };
            imgAlarm = new Image
            {
                Margin = new Thickness(0, 10, 0, 10),
                Source = "orders.png",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
            };
            stckOrders.Children.Add(imgAlarm);
            stckOrders.Children.Add(new Label
            {
                Text = "Заказы",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"]
            });
            footer.Children.Add(stckOrders);

            stckIvents = new StackLayout
            {
                Opacity = 0.8,
                Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"]
            };
            imgCamera = new Image
            {
                Margin = new Thickness(0, 10, 0, 10),
                Source = "ivent.png",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
            };
            stckIvents.Children.Add(imgCamera);
            stckIvents.Children.Add(new Label
            {
                Text = "Акции",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"]
            });
            footer.Children.Add(stckIvents);

            stckBascket = new StackLayout
            {
                Opacity = 0.8,
                Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"]
            };
            imgSettings = new Image
            {
                Margin = new Thickness(0, 10, 0, 10),
                Source = "korz.png",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
            };
            stckBascket.Children.Add(imgSettings);
            stckBascket.Children.Add(new Label
            {
                Text = "Корзина",
                Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"]
            });
            footer.Children.Add(stckBascket);

            mainStack.Children.Add(footer);
            absolute.Children.Add(mainStack);

            /************ категории списком *************/
            FilterOverlay = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(FilterOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(FilterOverlay, AbsoluteLayoutFlags.All);

            var overlayTap = new TapGestureRecognizer();
            overlayTap.Tapped += OnSwiped;
            FilterOverlay.GestureRecognizers.Add(overlayTap);

            var overlaySwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            overlaySwipe.Swiped += OnSwiped;
            FilterOverlay.GestureRecognizers.Add(overlaySwipe);

            var menuFrame = new Frame
            {
                Margin = new Thickness(0, 0, 100, 0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = false,
                BackgroundColor = (Color)Application.Current.Resources["Background_menu_footer"]
            };

            var menuStack = new StackLayout();

            FilterText = new Label
            {
                Text = "Наше меню",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White,
                Margin = new Thickness(20, 10, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            menuStack.Children.Add(FilterText);

            Categories_List_left = new CollectionView
            {
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView,
                VerticalOptions = LayoutOptions.StartAndExpand,
                SelectedItem = "OnItemSelected_list",
                SelectionMode = SelectionMode.None,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems
            };
            AbsoluteLayout.SetLayoutBounds(Categories_List_left, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Categories_List_left, AbsoluteLayoutFlags.All);
            Categories_List_left.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));
            Categories_List_left.Margin = new Thickness(0);
            Categories_List_left.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
            {
                SnapPointsAlignment = SnapPointsAlignment.Center,
                SnapPointsType = SnapPointsType.Mandatory,
                ItemSpacing = 5
            };
            Categories_List_left.ItemTemplate = LoadLeftCategoryTemplate();
            menuStack.Children.Add(Categories_List_left);

            menuFrame.Content = menuStack;
            FilterOverlay.Content = menuFrame;
            absolute.Children.Add(FilterOverlay);

            rootStack.Children.Add(absolute);
            Content = rootStack;

            var callItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Icon = "caled.png",
                Text = "+",
                Priority = 0
            };
            callItem.Name = "MenuItem1";
            callItem.Activated += called;
            ToolbarItems.Add(callItem);
        }
        #endregion
    }
}
