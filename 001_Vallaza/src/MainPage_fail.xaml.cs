/*
 * Xamarin.Forms page whose constructor only builds the layout defined in its paired XAML.
 */
using Xamarin.Forms;

namespace Vallaza
{
    public partial class MainPage_fail : ContentPage
    {
        public MainPage_fail()
        {
            this.InitializeComponent();
        }
    }
}
