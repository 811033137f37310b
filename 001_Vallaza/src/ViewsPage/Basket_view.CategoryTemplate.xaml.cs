/*
 * Builds the view for one category tile: a clipped frame around a touch-enabled stack holding a
 * button that shows the category name and a hidden label carrying its Id. Touching the stack runs
 * a selection command found on nbasket_view and passes it the hidden label, so the handler can
 * read the Id from that label's text.
 */
using Vallaza.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Plugin.Toast;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Vallaza.ViewsPage
{
    public partial class Basket_view : ContentPage
    {
        /// <summary>
        /// Builds one category tile of the side panel, a rounded frame holding the category's name
        /// and its hidden Id.
        /// </summary>
        private View CreateCategoryItemView()
        {
            var frame = new Frame
            {
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                CornerRadius = 10f,
                BackgroundColor = Color.Transparent
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(0)
            };
            layout.SetValue(XamEffects.TouchEffect.ColorProperty, Color.LightGray);

            var idLabel = new Label
            {
                StyleId = "Id",
                FontFamily = "Lobster",
                IsVisible = false,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            // The Id path is resolved against whatever binding context the tile inherits, normally
            // the category item it displays.
            idLabel.SetBinding(Label.TextProperty, "Id");

            // The explicit source makes the command resolve on nbasket_view instead of on the
            // item's binding context.
            layout.SetBinding(global::TouchEffect.TouchEff.CommandProperty,
                new Binding("ShortPressCommandSelection", source: nbasket_view));
            // The label object itself, not its text, is the parameter, so the text is read when
            // the command runs.
            layout.SetValue(global::TouchEffect.TouchEff.CommandParameterProperty, idLabel);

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

            layout.Children.Add(nameButton);
            layout.Children.Add(idLabel);

            frame.Content = layout;
            return frame;
        }
    }
}
