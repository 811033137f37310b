using Xamarin.Forms;

namespace Vallaza.Controls
{
    /// <summary>
    /// An entry drawn without the native underline; the Android head's CustomEntryRenderer styles it.
    /// </summary>
    public class CustomEntry : Entry
    {
    }

    /// <summary>
    /// Formats a phone entry as +7(XXX)XXX-XX-XX while digits are typed: 16 characters when full.
    /// </summary>
    public class PhoneNumberMaskBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var digits = "";
            foreach (var c in e.NewTextValue ?? "")
                if (char.IsDigit(c))
                    digits += c;
            // The leading 7 is the country code that "+7(" already shows.
            if (digits.StartsWith("7"))
                digits = digits.Substring(1);
            var text = "+7(";
            for (int i = 0; i < digits.Length && i < 10; i++)
            {
                if (i == 3)
                    text += ")";
                else if (i == 6 || i == 8)
                    text += "-";
                text += digits[i];
            }
            if (text != e.NewTextValue)
                ((Entry)sender).Text = text;
        }
    }

    /// <summary>
    /// Cuts an entry's text to MaxLength characters.
    /// </summary>
    public class EntryLengthValidator : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
        }
    }

    /// <summary>
    /// Fixed texts that the XAML shows.
    /// </summary>
    public static class Plaseholders
    {
        public static string FoodListName = "Наше меню";
    }
}
