/*
 * Works out a card's brand from the leading digits of its number and turns the brand into a value
 * for the view. Pick holds all the prefix rules. The image and colour converters only pass their
 * seven XAML-set properties to Pick, so both always agree on the brand. Every ConvertBack throws,
 * so these converters suit one-way bindings only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Vallaza.Converters
{
    static class CardNumber
    {
        /// <summary>
        /// The value given for the brand of a card number, told apart by its first digits.
        /// </summary>
        public static T Pick<T>(object value, T amex, T dinners, T discover, T jcb, T masterCard, T visa, T notRecognized)
        {
            // Spaces are dropped, so "4111 1111" is read as "41111111". A null or non-string value
            // becomes "" and gives notRecognized.
            var number = (value as string ?? "").Replace(" ", "");
            // Prefix returns -1 when the number is shorter than the length asked for, so no range
            // test can match; for example, "3" gives Prefix(2) = -1.
            int Prefix(int length) => number.Length >= length ? int.Parse(number.Substring(0, length)) : -1;
            // Anything long.TryParse rejects, such as letters or values beyond the range of long,
            // gives notRecognized before any prefix is read.
            if (number.Length == 0 || !long.TryParse(number, out _))
                return notRecognized;
            // The tests run top to bottom and the first match wins; for example, "3714" gives
            // Prefix(2) = 37, which is amex.
            if (Prefix(2) == 34 || Prefix(2) == 37)
                return amex;
            // For example, "3056" gives Prefix(3) = 305, which is dinners.
            if ((Prefix(3) >= 300 && Prefix(3) <= 305) || Prefix(2) == 36 || Prefix(2) == 38)
                return dinners;
            if (Prefix(4) == 6011 || Prefix(2) == 65 || (Prefix(3) >= 644 && Prefix(3) <= 649))
                return discover;
            if (Prefix(2) == 35)
                return jcb;
            // For example, "2221" gives Prefix(4) = 2221 and "5105" gives Prefix(2) = 51, both
            // masterCard.
            if ((Prefix(2) >= 51 && Prefix(2) <= 55) || (Prefix(4) >= 2221 && Prefix(4) <= 2720))
                return masterCard;
            if (Prefix(1) == 4)
                return visa;
            return notRecognized;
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

        /// <summary>
        /// The chosen property is used as a file name by ImageSource.FromFile.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ImageSource.FromFile(CardNumber.Pick(value, Amex, Dinners, Discover, JCB, MasterCard, Visa, NotRecognized));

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

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            CardNumber.Pick(value, Amex, Dinners, Discover, JCB, MasterCard, Visa, NotRecognized);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An image source from a file name or an address.
    /// </summary>
    public class SourceConverter : IValueConverter
    {
        /// <summary>
        /// Any non-string value, null included, gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string source ? (ImageSource)source : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
