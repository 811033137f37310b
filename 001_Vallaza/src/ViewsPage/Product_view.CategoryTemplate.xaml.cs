/*
 * Builds the data template for left-side category items: a rounded, transparent Frame around a
 * layout with a button showing the item's Name and a hidden label bound to its Id. Touching the
 * layout runs the page's ShortPressCommandSelection command with that label as parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    public partial class Product_view : ContentPage
    {
        private DataTemplate LoadLeftCategoryTemplate()
        {
            // The factory runs for each displayed item, so every item gets its own controls and
            // bindings.
            return new DataTemplate(() =>
            {
                // Invisible, this label only carries the Id for the command handler.
                var idLabel = new Label
                {
                    FontFamily = "Lobster",
                    IsVisible = false,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                idLabel.SetBinding(Label.TextProperty, "Id");

                var nameButton = new Button
                {
                    FontFamily = "Lobster",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                    Opacity = 3,
                    Margin = new Thickness(0),
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                    HorizontalOptions = LayoutOptions.Start
                };
                nameButton.SetBinding(Button.TextProperty, "Name");

                var content = new StackLayout
                {
                    Padding = new Thickness(0)
                };
                content.SetValue(XamEffects.TouchEffect.ColorProperty, Color.LightGray);
                // The command is resolved on the page, not on the item's BindingContext.
                content.SetBinding(global::TouchEffect.TouchEff.CommandProperty,
                    new Binding("ShortPressCommandSelection", source: nProduct_view));
                // The parameter is the Label object itself, not its text, so the handler must read
                // the Id from its Text.
                content.SetValue(global::TouchEffect.TouchEff.CommandParameterProperty, idLabel);
                content.Children.Add(nameButton);
                content.Children.Add(idLabel);

                // Clipping keeps the content inside the 10-unit rounded corners.
                return new Frame
                {
                    IsClippedToBounds = true,
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    BackgroundColor = Color.Transparent,
                    Content = content
                };
            });
        }
    }
}
