/*
 * Drives the app's master-detail shell: it fills the drawer with six menu entries and swaps the
 * detail area when one is chosen. A selection casts the entry's Id to int and passes it to
 * NavigateFromMenu on the application's current MainPage. NavigateFromMenu builds each page
 * lazily, wrapped in a NavigationPage, and caches it by id so later visits reuse it. It then makes
 * that page the Detail and closes the drawer. The starting detail page is created in the
 * constructor and is not part of that cache.
 */
using Vallaza.Models;
using Vallaza.ViewsPage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {

        /// <summary>
        /// The drawer entries; each entry's Id later selects which page NavigateFromMenu builds.
        /// </summary>
        readonly List<HomeMenuItem> MenuList;

        /// <summary>
        /// Yields null when the application's main page is not a MainPage.
        /// </summary>
        private static MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Keyed by the int value of MenuItemType; a page is created once per id and reused, so its
        /// navigation stack survives switching away and back.
        /// </summary>
        private readonly Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();
            MenuList = new List<HomeMenuItem>
            {
                new HomeMenuItem{ Id = MenuItemType.Home, Title = "Меню", Icon = "home.png"},
                new HomeMenuItem{ Id = MenuItemType.Ivents, Title = "Акции", Icon = "ivent.png"},
                new HomeMenuItem{ Id = MenuItemType.Vallaza, Title = "Доставка", Icon = "delivery.png"},
                new HomeMenuItem{ Id = MenuItemType.Bronirovanie, Title = "Способы оплаты", Icon = "payment.png"},
                new HomeMenuItem{ Id = MenuItemType.Support, Title = "Контакты", Icon = "contact.png"},
                new HomeMenuItem{ Id = MenuItemType.Settings, Title = "Личный кабинет", Icon = "lk.png"}
            };

            navigationDrawerList.ItemsSource = MenuList;

            navigationDrawerList.ItemSelected += async (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item;
                // this return ignores that second event.
                if (e.SelectedItem == null) return;

                // The enum is cast to int to match the keys of MenuPages.
                var id = (int)((HomeMenuItem)e.SelectedItem).Id;

                await RootPage.NavigateFromMenu(id);

                // Clearing the selection lets a tap on the already-selected entry raise
                // ItemSelected again.
                navigationDrawerList.SelectedItem = null;

            };

            // This first page is not stored in MenuPages, so the first Home selection builds a
            // separate Menu_main page.
            Detail = new NavigationPage(new Menu_main());
        }

        public async Task NavigateFromMenu(int id)
        {
            // Only uncached ids reach the switch. An id with no matching case adds nothing, and
            // the lookup after the switch then throws KeyNotFoundException.
            if (!MenuPages.ContainsKey(id))
            {
                // Ids such as Payment, Contact or Map have no entry in MenuList, so the drawer
                // never passes them here.
                switch (id)
                {

                    case (int)MenuItemType.Home:
                        MenuPages.Add(id, new NavigationPage(new Menu_main()));
                        break;
                    case (int)MenuItemType.Ivents:
                        MenuPages.Add(id, new NavigationPage(new Ivent_page()));
                        break;

                    case (int)MenuItemType.Vallaza:
                        MenuPages.Add(id, new NavigationPage(new Delivery_page()));
                        break;

                    case (int)MenuItemType.Payment:
                        MenuPages.Add(id, new NavigationPage(new Menu_children()));
                        break;                   
                  
                    case (int)MenuItemType.Bronirovanie:
                        MenuPages.Add(id, new NavigationPage(new Oplat_page()));
                        break;

                     case (int)MenuItemType.Contact:
                        MenuPages.Add(id, new NavigationPage(new Product_view()));
                        break;

                    case (int)MenuItemType.Support:
                        MenuPages.Add(id, new NavigationPage(new Contact_page()));
                        break;

                    case (int)MenuItemType.Contact_po:
                        MenuPages.Add(id, new NavigationPage(new Basket_view()));
                        break;

                    case (int)MenuItemType.Popup_window:
                        MenuPages.Add(id, new NavigationPage(new AddOrders()));
                        break;

                    case (int)MenuItemType.Link:
                        MenuPages.Add(id, new NavigationPage(new Orders_list()));
                        break;

                    case (int)MenuItemType.View_perem:
                        MenuPages.Add(id, new NavigationPage(new View_Orders()));
                        break;

                    case (int)MenuItemType.orders_restart:
                        MenuPages.Add(id, new NavigationPage(new AddOrders_restart()));
                        break;

                    case (int)MenuItemType.Ivent_Prew:
                        MenuPages.Add(id, new NavigationPage(new Ivent_prevew()));
                        break;

                    case (int)MenuItemType.Settings:
                        MenuPages.Add(id, new NavigationPage(new Settings()));
                        break;

                    case (int)MenuItemType.Map:
                        MenuPages.Add(id, new NavigationPage(new Map_cur()));
                        break;

                    case (int)MenuItemType.PaymentYC:
                        MenuPages.Add(id, new NavigationPage(new PaymentView()));
                        break;

                }
            }

            var newPage = MenuPages[id];
            // When the cached page is already the Detail, nothing changes, and the drawer is not
            // closed either.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // On Android only, a 100 ms pause comes after the Detail swap and before the
                // drawer is closed.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }

        private  void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
