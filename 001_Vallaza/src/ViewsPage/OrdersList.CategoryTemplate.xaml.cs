/*
 * Builds the item template for a category list: each item becomes a rounded, transparent card
 * showing the category name, with a touch command that receives a hidden label holding the item's
 * Id, so the handler can tell which category was pressed.
 */
using Xamarin.Forms;

namespace Vallaza.ViewsPage
{
    public partial class Orders_list : ContentPage
    {
        private DataTemplate CreateCategoryTemplate()
        {
            // The factory runs for each item view the list creates, so every card gets its own
            // controls, and the Name and Id bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    BackgroundColor = Color.Transparent
                };

                var layout = new StackLayout
                {
                    Padding = new Thickness(0)
                };
                layout.SetValue(global::XamEffects.TouchEffect.ColorProperty, Color.LightGray);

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

                var idLabel = new Label
                {
                    StyleId = "Id",
                    FontFamily = "Lobster",
                    IsVisible = false,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                // The label is never shown; it exists only to carry the item's Id to the touch
                // command.
                idLabel.SetBinding(Label.TextProperty, "Id");

                // The explicit source makes the command come from nOrders rather than from the
                // item.
                layout.SetBinding(global::TouchEffect.TouchEff.CommandProperty, new Binding("ShortPressCommandSelection", source: nOrders));
                // The parameter is the Label control itself, so the Id reaches the command only
                // through that label's Text.
                layout.SetValue(global::TouchEffect.TouchEff.CommandParameterProperty, idLabel);

                layout.Children.Add(nameButton);
                layout.Children.Add(idLabel);
                card.Content = layout;
                return card;
            });
        }
    }
}
