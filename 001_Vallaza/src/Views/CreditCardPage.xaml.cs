using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.Views
{
    /// <summary>
    /// A bank card entered by the user and shown through CreditCardDisplayView, which binds
    /// CardNumber, CardExpirationDate and CardCvv.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardPage : ContentPage
    {
        string cardNumber;
        string cardExpirationDate;
        string cardCvv;

        public string CardNumber
        {
            get => cardNumber;
            set { cardNumber = value; OnPropertyChanged(); }
        }

        public string CardExpirationDate
        {
            get => cardExpirationDate;
            set { cardExpirationDate = value; OnPropertyChanged(); }
        }

        public string CardCvv
        {
            get => cardCvv;
            set { cardCvv = value; OnPropertyChanged(); }
        }

        public CreditCardPage()
        {
            InitializeComponent();
            BindingContext = this;
        }
    }
}
