/*
 * Builds the item template for a category list: each item is a rounded, clipped frame holding a
 * stack with a transparent button showing the bound Name and a hidden label bound to Id. Touching
 * the stack runs the page's ShortPressCommandSelection command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
	public partial class AddOrders_restart : ContentPage
	{
		private DataTemplate CreateCategoryTemplate()
		{
			// The factory runs once for each item the template creates, so every item gets its own
			// controls.
			return new DataTemplate(() =>
			{
				var frame = new Frame
				{
					IsClippedToBounds = true,
					Padding = new Thickness(0),
					CornerRadius = 10f,
					BackgroundColor = Color.Transparent
				};

				var stack = new StackLayout
				{
					Padding = new Thickness(0)
				};
				stack.SetValue(XamEffects.TouchEffect.ColorProperty, Color.LightGray);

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
				idLabel.SetBinding(Label.TextProperty, "Id");

				// Setting source to this resolves the path against the page, not the item's
				// binding context.
				stack.SetBinding(TouchEffect.TouchEff.CommandProperty, new Binding("ShortPressCommandSelection", source: this));
				// The parameter is the hidden Label object itself, so the command receives the
				// item's Id through that label's Text.
				stack.SetValue(TouchEffect.TouchEff.CommandParameterProperty, idLabel);

				stack.Children.Add(nameButton);
				stack.Children.Add(idLabel);

				frame.Content = stack;
				return frame;
			});
		}
	}
}
