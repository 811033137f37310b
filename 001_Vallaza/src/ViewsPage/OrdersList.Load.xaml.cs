/*
 * Loads all rows of the orders table, then shows them in order_list or, if there are none, shows
 * Col_order instead.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace Vallaza.ViewsPage
{
    public partial class Orders_list : ContentPage
	{
        private async Task LoadDataAsync()
        {
            // Any exception is caught and ignored, so both views keep their previous visibility.
            try
            {

                var order_ = _connection.QueryAsync<Orders>("select * from orders").Result;

                if (order_.Count > 0)
                {
                    order_list.IsVisible = true;
                    Col_order.IsVisible = false;
                    // Each Orders row becomes an item in order_list.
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
