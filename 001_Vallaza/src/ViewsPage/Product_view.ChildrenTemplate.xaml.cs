/*
 * Builds in code a data template that shows each bound item's Name as a rounded orange chip,
 * switches the chip's background with the item's Active value, and sends taps to Click_categories.
 * Resources are looked up by key, first on the page and then on the application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    public partial class Product_view : ContentPage
    {
        private DataTemplate LoadChildrenTemplate()
        {
            // The factory runs once for each item, so every chip gets its own frame, label,
            // triggers and tap recognizer.
            return new DataTemplate(() =>
            {
                var chip = new Frame
                {
                    StyleId = "fra",
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Margin = new Thickness(5),
                    CornerRadius = 15f,
                    Padding = new Thickness(10, 0, 10, 0),
                    BackgroundColor = (Color)GetStaticResource("Button_Orange_back")
                };

                // This trigger and the next one swap the background between the active and the
                // normal resource when the bound Active value matches "True" or "False".
                var activeTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("Active"),
                    Value = "True"
                };
                activeTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = GetStaticResource("Button_Orange_back_activ")
                });
                chip.Triggers.Add(activeTrigger);

                var inactiveTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("Active"),
                    Value = "False"
                };
                inactiveTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = GetStaticResource("Button_Orange_back")
                });
                chip.Triggers.Add(inactiveTrigger);

                var tap = new TapGestureRecognizer();
                // The chip frame is the sender of Tapped, and its BindingContext is the item.
                tap.Tapped += Click_categories;
                chip.GestureRecognizers.Add(tap);

                var name = new Label
                {
                    StyleId = "name",
                    FontFamily = "Lobster",
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                name.SetBinding(Label.TextProperty, "Name");
                // If neither dictionary holds the key, GetStaticResource returns null and this
                // cast to Color throws.
                name.TextColor = (Color)GetStaticResource("Button_Orange_text");

                chip.Content = name;
                return chip;
            });
        }

        /// <summary>
        /// A key in the page's resources wins over the same key in the application's resources.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
