/*
 * A StackLayout whose child views come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardDisplayView : StackLayout
    {
        public CreditCardDisplayView()
        {
            // Creates the children declared in XAML and adds them to this layout.
            InitializeComponent();
        }
    }
}
