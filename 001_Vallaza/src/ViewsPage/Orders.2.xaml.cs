using Vallaza.SqliteSync;
using Vallaza.Tables;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using static Vallaza.Class.Connectivity.Connection;
using Vallaza.Connection_DB;
using System.Net.Http;
using System.Threading.Tasks;
using static Vallaza.Class.DialogService;
using static Vallaza.Class.DependencyService.OkHttpClient;
using static Vallaza.Class.DependencyService.MyGlobals;
using Vallaza.Class.ObjectService;
using Vallaza.Class.DependencyInterface;
using Vallaza.Class.ObjectService.AliObject;
using Vallaza.Class;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orders_list : ContentPage
	{
		public Orders_list ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Shows either the order list or the placeholder panel, never both, depending on whether
        /// the orders table has any rows. An empty table shows the placeholder.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {

                // Blocks on .Result until the query finishes, so this runs synchronously despite
                // the async signature.
                var order_ = _connection.QueryAsync<Orders>("select * from orders").Result;

                if (order_.Count > 0)
                {
                    order_list.IsVisible = true;
                    Col_order.IsVisible = false;
                    // Binding the fetched rows replaces whatever items the list showed before.
                    BindableLayout.SetItemsSource(order_list,order_);
                }
                else
                {
                    Col_order.IsVisible = true;
                    order_list.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
