/*
 * Builds the whole basket page in code inside InitializeComponent, with colors and styles taken
 * from the application resource dictionary. The page is an AbsoluteLayout holding two children.
 * The first is a main column: a scrolling basket area above a footer of action buttons and a
 * four-tab navigation bar. The second is a filter panel with a category list, added later so it is
 * drawn on top. The basket FlexLayout and the category CollectionView both bind their items to the
 * page's BindingContext itself, so the same object feeds both lists. Controls that other members
 * of the class show, hide or read are kept in fields, and purely structural containers stay local.
 */
namespace Vallaza.ViewsPage
{
    using System.CodeDom.Compiler;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Newtonsoft.Json;
    using System.Timers;
    using Rg.Plugins.Popup.Services;
    using TouchEffect;
    using Plugin.Connectivity;

	public partial class Basket_view : ContentPage
	{
		/// <summary>
		/// Holds a reference to the page itself, assigned as the first step of InitializeComponent.
		/// </summary>
		private Basket_view nbasket_view;
		private Label Col_tovar;
		private StackLayout not_tovar;
		private FlexLayout basket_list;
		private Button not_tovar_button;
		private Button sendOrders;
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

		private void InitializeComponent ()
		{
			nbasket_view = this;

			var titleLabel = new Label
			{
				Text = "Корзина",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = (Color)(OnPlatform<Color>)Application.Current.Resources["Title_color"],
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			// Replaces the plain text title with this label in the navigation bar, which only
			// shows when the page is hosted in a NavigationPage.
			NavigationPage.SetTitleView(this, titleLabel);

			// Both empty-basket elements start hidden, so no empty-state text appears until
			// something sets IsVisible.
			Col_tovar = new Label
			{
				FontFamily = "Lobster",
				Text = "В корзине пока нет товаров",
				IsVisible = false,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			};

			not_tovar = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					new Image
					{
						Source = "basket.png",
						HorizontalOptions = LayoutOptions.Center,
						Aspect = Aspect.AspectFill,
						Margin = new Thickness(0, 10, 30, 0),
						WidthRequest = 150
					},
					new Label { HorizontalOptions = LayoutOptions.Center, TextColor = Color.Black, Text = "Ваша корзина пуста!" },
					new Label { HorizontalOptions = LayoutOptions.Center, TextColor = Color.Black, Text = "Перейдите в меню и добавьте в неё" },
					new Label { HorizontalOptions = LayoutOptions.Center, TextColor = Color.Black, Text = "превосходную еду!" }
				}
			};

			// Lays the two empty-state elements side by side; while both are hidden this row takes
			// no visible space.
			var emptyInfo = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 10, 0, 0),
				Children = { Col_tovar, not_tovar }
			};

			// Row direction with Wrap flows item views left to right and starts a new line when a
			// row is full, so the number of columns depends on item width and screen width.
			basket_list = new FlexLayout
			{
				Direction = FlexDirection.Row,
				Wrap = FlexWrap.Wrap,
				JustifyContent = FlexJustify.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, 10),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Path "." binds ItemsSource to the BindingContext object itself, and BindableLayout
			// then creates one view per item from the template; the FlexLayout does not scroll, so
			// scrolling comes from the surrounding ScrollView.
			basket_list.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("."));
			BindableLayout.SetItemTemplate(basket_list, LoadDataTemplate());

			var basketListHolder = new StackLayout
			{
				BackgroundColor = Color.White,
				Children = { basket_list }
			};

			var scrollContent = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { emptyInfo, basketListHolder }
			};

			// Scrolls the empty-state row and the list together, while the footer sits outside the
			// scroll and stays in place.
			var scroll = new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				BackgroundColor = Color.White,
				Content = scrollContent
			};

			var scrollHolder = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { scroll }
			};

			not_tovar_button = new Button
			{
				FontFamily = "Lobster",
				CornerRadius = 20,
				BackgroundColor = (Color)Application.Current.Resources["Button_Orange_back"],
				TextColor = (Color)Application.Current.Resources["Button_Orange_text"],
				Margin = new Thickness(5),
				Text = "Перейти в меню"
			};
			not_tovar_button.Clicked += GoMenu;

			sendOrders = new Button
			{
				FontFamily = "Lobster",
				CornerRadius = 20,
				BackgroundColor = (Color)Application.Current.Resources["Button_Orange_back"],
				TextColor = (Color)Application.Current.Resources["Button_Orange_text"],
				Margin = new Thickness(5),
				Text = "ОФОРМИТЬ ЗАКАЗ"
			};
			sendOrders.Clicked += SendOrders_ivent;
			// The order button starts hidden while the go-to-menu button is visible, which matches
			// an empty basket.
			sendOrders.IsVisible = false;

			var buttonsHolder = new StackLayout
			{
				Children = { not_tovar_button, sendOrders }
			};

			imgHome = new Image
			{
				Source = "home.png",
				Margin = new Thickness(0, 10, 0, 10),
				Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
			};
			// Each tab pairs an icon with a caption; inactive tabs are dimmed to opacity 0.8.
			stckHome = new StackLayout
			{
				Opacity = 0.8,
				Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"],
				Children =
				{
					imgHome,
					new Label { Text = "Меню", Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"] }
				}
			};

			imgAlarm = new Image
			{
				Margin = new Thickness(0, 10, 0, 10),
				Source = "orders.png",
				Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
			};
			stckOrders = new StackLayout
			{
				Opacity = 0.8,
				Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"],
				Children =
				{
					imgAlarm,
					new Label { Text = "Заказы", Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"] }
				}
			};

			imgCamera = new Image
			{
				Margin = new Thickness(0, 10, 0, 10),
				Source = "ivent.png",
				Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
			};
			stckIvents = new StackLayout
			{
				Opacity = 0.8,
				Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"],
				Children =
				{
					imgCamera,
					new Label { Text = "Акции", Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"] }
				}
			};

			imgSettings = new Image
			{
				Margin = new Thickness(0, 10, 0, 10),
				Source = "korz.png",
				Style = (Style)Application.Current.Resources["ButtonNavigationBarImageStyle"]
			};
			// The basket tab is the current page, so it gets full opacity and the Buttom_active
			// background instead of the dimmed look.
			stckBascket = new StackLayout
			{
				Opacity = 1,
				BackgroundColor = (Color)Application.Current.Resources["Buttom_active"],
				Style = (Style)Application.Current.Resources["ButtonNavigationBarStackLayoutStyle"],
				Children =
				{
					imgSettings,
					new Label { Text = "Корзина", Style = (Style)Application.Current.Resources["ButtonNavigationBarLabelStyle"] }
				}
			};

			var navigationBar = new StackLayout
			{
				BackgroundColor = (Color)Application.Current.Resources["Background_menu_footer"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { stckHome, stckOrders, stckIvents, stckBascket }
			};
			AbsoluteLayout.SetLayoutBounds(navigationBar, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(navigationBar, AbsoluteLayoutFlags.All);

			// LayoutOptions.End pushes the buttons and navigation bar to the bottom of
			// mainContent, under the expanding scroll area.
			var footer = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				Children = { buttonsHolder, navigationBar }
			};

			var mainContent = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { scrollHolder, footer }
			};
			// Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make mainContent fill
			// the full width and height of the AbsoluteLayout.
			AbsoluteLayout.SetLayoutBounds(mainContent, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainContent, AbsoluteLayoutFlags.All);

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
				BackgroundColor = (Color)Application.Current.Resources["Background_menu_footer"],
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
			// Binds to the same BindingContext as the basket FlexLayout, so both lists enumerate
			// the same object.
			Categories_List_left.SetBinding(ItemsView.ItemsSourceProperty, new Binding("."));

			// The right margin of 100 keeps the panel's right edge 100 units short of the
			// overlay's width.
			var filterPanel = new StackLayout
			{
				BackgroundColor = (Color)Application.Current.Resources["Background_menu_footer"],
				Margin = new Thickness(0, 0, 100, 0),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				InputTransparent = false,
				Children = { FilterText, Categories_List_left }
			};

			FilterOverlay = new ContentView
			{
				AnchorX = 500,
				AnchorY = 500,
				Opacity = 1,
				BackgroundColor = Color.Transparent
			};
			// A tap and a left swipe both call OnSwiped. Because Tapped and Swiped use different
			// event-args types, the handler's second parameter must be a type both convert to,
			// such as EventArgs.
			var overlayTap = new TapGestureRecognizer();
			overlayTap.Tapped += OnSwiped;
			FilterOverlay.GestureRecognizers.Add(overlayTap);
			var overlaySwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			overlaySwipe.Swiped += OnSwiped;
			FilterOverlay.GestureRecognizers.Add(overlaySwipe);
			FilterOverlay.Content = filterPanel;

			var absoluteLayout = new AbsoluteLayout
			{
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Children added later are drawn above earlier ones, so adding mainContent before
			// FilterOverlay keeps the overlay on top, where it receives touches in the area they
			// share.
			absoluteLayout.Children.Add(mainContent);
			absoluteLayout.Children.Add(FilterOverlay);

			Content = new StackLayout
			{
				BackgroundColor = Color.White,
				Children = { absoluteLayout }
			};

			// Primary order places the item in the navigation bar itself rather than in a
			// secondary menu, and its Clicked event is routed to Called.
			var menuItem = new ToolbarItem
			{
				Name = "MenuItem1",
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
