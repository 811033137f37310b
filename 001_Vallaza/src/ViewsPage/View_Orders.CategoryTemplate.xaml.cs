namespace Vallaza.ViewsPage
{
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;



    public partial class View_Orders : ContentPage
    {
        /// <summary>
        /// Builds the view for one category of the side panel; each call returns a new card whose
        /// bindings resolve against that category.
        /// </summary>
        private sealed class CategoryItemTemplate
        {
            internal View_Orders root;

            //****************** DATA TEMPLATE ************************

            internal object LoadDataTemplate()
            {
                Frame frame = new Frame
                    {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    CornerRadius = 10,
                    IsClippedToBounds = true,

                };

                // Each card gets its own name scope, so every card can register "Id" without
                // clashing with the other cards.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(frame, nameScope);

                Label label_id = new Label();
                nameScope.RegisterName("Id", label_id);
                if (label_id.StyleId == null)
                {
                    label_id.StyleId = "Id";
                }

                StackLayout stackLayout = new StackLayout
                {
                    Padding = new Thickness(0),
                };
                stackLayout.SetValue(XamEffects.TouchEffect.ColorProperty, Color.LightGray);
                // The command comes from root.nView_orders rather than from the category, so
                // every card shares one selection command.
                var commandBinding = new Binding { Source = root.nView_orders, Path = "ShortPressCommandSelection" };
                stackLayout.SetBinding(TouchEffect.TouchEff.CommandProperty, commandBinding);
                // The hidden label itself is passed as the parameter, so the command reads the
                // tapped category's identifier from its bound Text.
                stackLayout.SetValue(TouchEffect.TouchEff.CommandParameterProperty, label_id);

                Button label_button = new Button
                {
                    FontFamily = "Lobster",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(15, 0, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                    Opacity = 3,
                    Margin = new Thickness(0),
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                };
                label_button.HorizontalOptions = LayoutOptions.Start;
                label_button.SetBinding(Button.TextProperty, new Binding("Name"));
                stackLayout.Children.Add(label_button);

                label_id.FontFamily = "Lobster";
                label_id.SetBinding(Label.TextProperty, new Binding("Id"));
                // The identifier is bound but never shown; it exists only to travel with the tap.
                label_id.IsVisible = false;
                label_id.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                stackLayout.Children.Add(label_id);

                // The frame's corner radius and clipping round off the stack layout's touch
                // highlight.
                frame.Content = stackLayout;

                return frame;
            }
        }
    }
}
