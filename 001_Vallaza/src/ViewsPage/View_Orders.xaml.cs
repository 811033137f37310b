/*
 * Shows one saved order and lets the user order it again. The order id comes from the Preferences
 * key "Order_view". The order lines are read from the local SQLite tables order_products, product
 * and variants, and the customer fields from the orders table. On each appearance the page
 * rebuilds its command bindings, reloads the order and refreshes a slide-in category panel from
 * the server, which is cached in SQLite before it is shown. The bottom tab stacks navigate through
 * the MainPage menu, and the Home tab slides the panel in. The cash_price fragment is spliced into
 * both order queries and adds a cash column only when an account row exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Vallaza.Controls;
using Vallaza.Models;
using static Vallaza.App;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Toast;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class View_Orders : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and used by the order queries;
		/// RefreshDataAsync_Categories_list opens its own local connection instead.
		/// </summary>
		private readonly SQLiteAsyncConnection _connection;

		private ICommand ata;

		private ICommand atb;

		[Obsolete]
		private MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;

		public ICommand ShortPressCommandSelection
		{
			get
			{
				return ata;
			}
			set
			{
				// PropertyChanged is raised only when a different command object is assigned;
				// Menu_item_command assigns new Command instances on every appearance, so bindings
				// are notified each time.
				if (object.Equals(ata, value))
				{
					return;
				}
				ata = value;
				OnPropertyChanged("ShortPressCommandSelection");
			}
		}

		public ICommand ShortPressCommandSelectionCategories
		{
			get
			{
				return atb;
			}
			set
			{
				if (object.Equals(atb, value))
				{
					return;
				}
				atb = value;
				OnPropertyChanged("ShortPressCommandSelectionCategories");
			}
		}

		/// <summary>
		/// Slides the panel 500 units to the left over 200 ms, then makes it transparent; IsVisible
		/// is left as it was.
		/// </summary>
		public async Task Hide_category_panel()
		{
			await FilterOverlay.TranslateTo(-500.0, 0.0, 200u);
			FilterOverlay.Opacity = 0.0;
		}

		/// <summary>
		/// SQL fragment placed right after product.body in the select lists; an empty value means
		/// no cash column. For example, a cheapest variant price of 250 and product.cash of 10 give
		/// 250/100.0*10 = 25.0, INSTR finds '.' at position 3, and substr(...,1,2) yields "25".
		/// </summary>
		private string cash_price = "";

		/// <summary>
		/// Returned by Reset_tab_highlight as the timer's repeat flag, so the timer fires again
		/// only while this is true.
		/// </summary>
		private bool alive = false;

		public View_Orders()
		{
			// Auto-hides the iOS home indicator only on iOS versions above 11.
			if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major > 11)
			{
				Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetPrefersHomeIndicatorAutoHidden(On<iOS>(), value: true);
			}
			InitializeComponent();
			// The panel starts off-screen and transparent; the constructor cannot await, so the
			// slide runs without waiting.
			FilterOverlay.TranslateTo(-500.0, 0.0, 200u);
			FilterOverlay.Opacity = 0.0;
			_connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
			// The account check has to run before any order query so that cash_price is ready;
			// OnAppearing repeats it so that a change in the account table since construction is
			// picked up.
			if (_connection.QueryAsync<Account>("select * from account").Result.Count > 0)
			{
				cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
			}
			else
			{
				cash_price = "";
			}
			TapGestureRecognizer tapHome = new TapGestureRecognizer();
			// The Home tab highlights itself, schedules the one-second style reset, then makes the
			// panel visible and slides it in to x = 0.
			tapHome.Tapped += async delegate
			{
				stckHome.Opacity = 1.0;
				stckHome.BackgroundColor = Color.FromHex("11183c");
				// The timer returns alive, which is false, so it restores the Home tab style once.
				Device.StartTimer(TimeSpan.FromSeconds(1.0), Reset_tab_highlight);
				FilterOverlay.Opacity = 1.0;
				FilterOverlay.IsVisible = true;
				await FilterOverlay.TranslateTo(0.0, 0.0, 200u);
			};
			stckHome.GestureRecognizers.Add(tapHome);
			TapGestureRecognizer tapOrders = new TapGestureRecognizer();
			// The other tabs hand navigation to MainPage through their menu item ids.
			tapOrders.Tapped += delegate
			{
				RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
			};
			stckOrders.GestureRecognizers.Add(tapOrders);
			TapGestureRecognizer tapIvents = new TapGestureRecognizer();
			tapIvents.Tapped += delegate
			{
				RootPage.NavigateFromMenu((int)MenuItemType.menu_actions);
			};
			stckIvents.GestureRecognizers.Add(tapIvents);
			TapGestureRecognizer tapBascket = new TapGestureRecognizer();
			tapBascket.Tapped += delegate
			{
				RootPage.NavigateFromMenu((int)MenuItemType.Bascket_gl);
			};
			stckBascket.GestureRecognizers.Add(tapBascket);
		}

		/// <summary>
		/// Restores the tab's resting opacity and colour; the bool return value tells
		/// Device.StartTimer whether to call it again.
		/// </summary>
		private bool Reset_tab_highlight()
		{
			stckHome.Opacity = 0.8;
			stckHome.BackgroundColor = Color.FromHex("1a224d");
			return alive;
		}

		[Obsolete]
		private void Menu_item_command()
		{
			// The commands are bound from XAML to the category panel entries, and each one
			// receives the tapped Label as its parameter.
			ShortPressCommandSelection = new Command(OnItemSelected_list);
			ShortPressCommandSelectionCategories = new Command(Click_categories_list);
		}

		protected override async void OnDisappearing()
		{
			// Hides the panel on leaving, so the page comes back with it closed.
			FilterOverlay.Opacity = 0.0;
			FilterOverlay.TranslateTo(-500.0, 0.0, 200u);
		}

		protected override async void OnAppearing()
		{
			// When offline the page only shows a toast; the local order queries still run, and the
			// category refresh checks the connection itself.
			if (!CrossConnectivity.Current.IsConnected)
			{
				CrossToastPopUp.Current.ShowToastMessage("Нет соединения с интернетом!", Plugin.Toast.Abstractions.ToastLength.Short);
			}
			if (_connection.QueryAsync<Account>("select * from account").Result.Count > 0)
			{
				cash_price = ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash";
			}
			else
			{
				cash_price = "";
			}
			// Commands are set before the data loads, and the order is loaded before the
			// categories.
			Menu_item_command();
			await RefreshDataAsync_ViewOrders();
			await RefreshDataAsync_Categories_list();
		}

		private void ImageWave_Finish(object sender, CachedImageEvents.FinishEventArgs e)
		{
		}

		private void ImageWave_DownloadStarted(object sender, CachedImageEvents.DownloadStartedEventArgs e)
		{
		}

		/// <summary>
		/// Totals the item count and the price-times-count sum over the order lines. For example,
		/// lines of 2×150 and 1×300 give a count of 3 and a sum of 600. Any exception leaves the
		/// labels and the list as they were.
		/// </summary>
		private async Task RefreshDataAsync_ViewOrders()
		{
			int count = 0;
			int sum = 0;
			try
			{
				// The variant id is aliased as Variants; the reorder handler reads this column to
				// re-add each item.
				List<Basket_views> order_lines = _connection.QueryAsync<Basket_views>("select order_products.id_product,product.body" + cash_price + ",order_products.count,order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;
				for (int i = 0; i < order_lines.Count; i++)
				{
					count += order_lines[i].Count;
					sum += order_lines[i].Price * order_lines[i].Count;
					// Only the first image row of each product is attached, for display.
					List<Images> line_images = _connection.QueryAsync<Images>("SELECT * FROM images  where product_id=?", order_lines[i].Id_product).Result;
					if (line_images.Count != 0)
					{
						order_lines[i].Images_one = line_images[0];
					}
				}
				Col_tovar.Text = "В корзине " + count + " товаров на сумму " + sum + "р";
				// If no order row matches, indexing [0] throws into the catch, which also skips
				// binding basket_list below.
				List<Orders> order_rows = _connection.QueryAsync<Orders>("select * from orders where  Order_id=?", Preferences.Get("Order_view", "0")).Result;
				CName.Text = order_rows[0].Name;
				CContact.Text = order_rows[0].Contact;
				CStreet.Text = order_rows[0].Streets;
				CComents.Text = order_rows[0].Comments;
				basket_list.ItemsSource = order_lines;
			}
			catch (Exception)
			{
			}
		}

		[Obsolete]
		protected override bool OnBackButtonPressed()
		{
			RootPage.NavigateFromMenu((int)MenuItemType.mOrder_en);
			return true;
		}

		private async void Called(object sender, EventArgs args)
		{
			await Task.Delay(100);
			// Waits 100 ms, then pushes called_view as an animated popup.
			await base.Navigation.PushPopupAsync(new called_view(), animate: true);
		}

		[Obsolete]
		private async void Click_orders_buttom_restart(object Sender, EventArgs e)
		{
			Preferences.Get("Order_view", "0");
			// The local basket table is emptied first, so after re-adding it holds only this
			// order's items.
			_ = _connection.QueryAsync<Basket>("delete FROM basket  ").Result;
			List<Basket_views> rows = _connection.QueryAsync<Basket_views>("select order_products.id_product,order_products.count,product.body" + cash_price + ",order_products.date_add,order_products.comments,order_products.variant_id as Variants,product.meta_title,product.meta_description,variants.price from order_products , product, variants where order_products.id_product = product.id and variants.id = order_products.variant_id and order_products.Id_order=?", Preferences.Get("Order_view", "0")).Result;
			for (int i = 0; i < rows.Count; i++)
			{
				// Each item is added by variant id as many times as the order had of it.
				for (int count = 0; count < rows[i].Count; count++)
					await InternetConnectGetPost.product_add_basket(rows[i].Variants.ToString());
			}
			// Navigation happens only after every add has been awaited.
			RootPage.NavigateFromMenu((int)MenuItemType.orders_restart);
		}

		private async void OnSwiped(object Sender, EventArgs e)
		{
			// A swipe on the panel closes it.
			Hide_category_panel();
		}

		private async Task RefreshDataAsync_Categories_list()
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				SQLiteAsyncConnection _connection = DependencyService.Get<ISQLiteConnector>().GetConnection();
				try
				{
					string key_m = Preferences.Get("avtorization", "1");
					// Posts form fields to categories.php under the stored link_main base. A
					// response equal to the fixed marker string is ignored; anything else is
					// parsed as a JSON list of categories.
					Uri requestUri = new Uri(Preferences.Get("link_main", "") + "/application_v2/categories.php");
					HttpClient httpClient = new HttpClient();
					FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("K_E_Y", "YOUR_API_KEY"),
						new KeyValuePair<string, string>("key_m", key_m),
						new KeyValuePair<string, string>("endatas", "6")
					});
					string response = await (await httpClient.PostAsync(requestUri, content).ConfigureAwait(true)).Content.ReadAsStringAsync();
					if (response.ToString() != "wetewtghdrtj6usrugjr65346u65uijr")
					{
						List<Categories> received_list = JsonConvert.DeserializeObject<List<Categories>>(response.ToString()).ToList();
						ObservableCollection<Categories> received = new ObservableCollection<Categories>(received_list);
						// On the first run the count is stored and everything is inserted. Later
						// the cache is rebuilt only when the local row count differs from the
						// received count, so equal counts keep the old rows.
						if (Preferences.ContainsKey("Count_Categories"))
						{
							if ((await _connection.QueryAsync<Categories>("SELECT * FROM Categories")).Count != received.Count)
							{
								Preferences.Set("Count_Categories", received.Count.ToString());
								// Both tables are cleared before reinserting, so no categories or
								// children are duplicated.
								await _connection.DeleteAllAsync<Categories>();
								await _connection.DeleteAllAsync<Categories_children>();
								for (int i = 0; i < received.Count; i++)
								{
									// Only Id, Parent_id, Name, Url and Image are copied into the
									// stored row; the children are inserted as separate rows
									// before their parent.
									Categories ans_item = new Categories
									{
										Id = received[i].Id,
										Parent_id = received[i].Parent_id,
										Name = received[i].Name,
										Url = received[i].Url,
										Image = received[i].Image
									};
									if (received[i].Children != null)
									{
										ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received[i].Children);
										if (received_children.Count > 0)
										{
											for (int j = 0; j < received_children.Count; j++)
											{
												Categories_children ans_chil_item = received_children[j];
												await _connection.InsertAsync(ans_chil_item);
											}
										}
									}
									Categories ans_item2 = ans_item;
									await _connection.InsertAsync(ans_item2);
								}
							}
						}
						else
						{
							Preferences.Set("Count_Categories", received.Count.ToString());
							for (int i = 0; i < received.Count; i++)
							{
								Categories ans_item = new Categories
								{
									Id = received[i].Id,
									Parent_id = received[i].Parent_id,
									Name = received[i].Name,
									Url = received[i].Url,
									Image = received[i].Image
								};
								if (received[i].Children != null)
								{
									ObservableCollection<Categories_children> received_children = new ObservableCollection<Categories_children>(received[i].Children);
									if (received_children.Count > 0)
									{
										for (int j = 0; j < received_children.Count; j++)
										{
											Categories_children ans_chil_item = received_children[j];
											await _connection.InsertAsync(ans_chil_item);
										}
									}
								}
								Categories ans_item3 = ans_item;
								await _connection.InsertAsync(ans_item3);
							}
						}
						// The panel is filled from the database, not from the response, so it
						// shows the cached rows even when nothing was rebuilt.
						List<Categories> main_categories = _connection.QueryAsync<Categories>("SELECT * FROM categories ").Result;
						for (int k = 0; k < main_categories.Count; k++)
						{
							List<Categories_children> children_list = await _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", main_categories[k].Id);
							for (int l = 0; l < children_list.Count; l++)
							{
								// The query already filters on parent_id, so any category with
								// children gets the whole child list assigned.
								if (Convert.ToInt32(main_categories[k].Id) == Convert.ToInt32(children_list[l].Parent_id))
								{
									main_categories[k].Children = children_list.ToList();
								}
							}
						}
						Categories_List_left.ItemsSource = main_categories;
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The Label text carries the category id. Text that is not numeric makes Convert.ToInt32
		/// throw before anything is stored.
		/// </summary>
		public async void OnItemSelected_list(object Sender)
		{
			Label label = (Label)Sender;
			Hide_category_panel();
			int children_id = Convert.ToInt32(label.Text);
			// Saved under children_id before navigating to the menu_list page.
			Preferences.Set("children_id", children_id);
			await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
		}

		[Obsolete]
		private async void Click_categories_list(object Sender)
		{
			// Same as OnItemSelected_list, except that the category panel is not closed first.
			int children_id = Convert.ToInt32(((Label)Sender).Text);
			Preferences.Set("children_id", children_id);
			await RootPage.NavigateFromMenu((int)MenuItemType.menu_list);
		}
	}
}
