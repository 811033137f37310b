using System;
using System.Globalization;
using Xamarin.Forms;

namespace Vallaza.Converters
{
    /// <summary>
    /// The card brands told apart by a card number's first digits.
    /// </summary>
    enum CardBrand { NotRecognized, Amex, Dinners, Discover, JCB, MasterCard, Visa }

    static class CardNumber
    {
        public static CardBrand BrandOf(object value)
        {
            var number = (value as string ?? "").Replace(" ", "");
            int Prefix(int length) => number.Length >= length ? int.Parse(number.Substring(0, length)) : -1;
            if (number.Length == 0 || !long.TryParse(number, out _))
                return CardBrand.NotRecognized;
            if (Prefix(2) == 34 || Prefix(2) == 37)
                return CardBrand.Amex;
            if ((Prefix(3) >= 300 && Prefix(3) <= 305) || Prefix(2) == 36 || Prefix(2) == 38)
                return CardBrand.Dinners;
            if (Prefix(4) == 6011 || Prefix(2) == 65 || (Prefix(3) >= 644 && Prefix(3) <= 649))
                return CardBrand.Discover;
            if (Prefix(2) == 35)
                return CardBrand.JCB;
            if ((Prefix(2) >= 51 && Prefix(2) <= 55) || (Prefix(4) >= 2221 && Prefix(4) <= 2720))
                return CardBrand.MasterCard;
            if (Prefix(1) == 4)
                return CardBrand.Visa;
            return CardBrand.NotRecognized;
        }
    }

    /// <summary>
    /// The image of the card brand that a card number belongs to.
    /// </summary>
    public class CardNumberToImageConverter : IValueConverter
    {
        public string Amex { get; set; }
        public string Dinners { get; set; }
        public string Discover { get; set; }
        public string JCB { get; set; }
        public string MasterCard { get; set; }
        public string Visa { get; set; }
        public string NotRecognized { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (CardNumber.BrandOf(value))
            {
                case CardBrand.Amex: return ImageSource.FromFile(Amex);
                case CardBrand.Dinners: return ImageSource.FromFile(Dinners);
                case CardBrand.Discover: return ImageSource.FromFile(Discover);
                case CardBrand.JCB: return ImageSource.FromFile(JCB);
                case CardBrand.MasterCard: return ImageSource.FromFile(MasterCard);
                case CardBrand.Visa: return ImageSource.FromFile(Visa);
                default: return ImageSource.FromFile(NotRecognized);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The colour of the card brand that a card number belongs to.
    /// </summary>
    public class CardNumberToColorConverter : IValueConverter
    {
        public Color Amex { get; set; }
        public Color Dinners { get; set; }
        public Color Discover { get; set; }
        public Color JCB { get; set; }
        public Color MasterCard { get; set; }
        public Color Visa { get; set; }
        public Color NotRecognized { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (CardNumber.BrandOf(value))
            {
                case CardBrand.Amex: return Amex;
                case CardBrand.Dinners: return Dinners;
                case CardBrand.Discover: return Discover;
                case CardBrand.JCB: return JCB;
                case CardBrand.MasterCard: return MasterCard;
                case CardBrand.Visa: return Visa;
                default: return NotRecognized;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An image source from a file name or an address.
    /// </summary>
    public class SourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string source ? (ImageSource)source : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
