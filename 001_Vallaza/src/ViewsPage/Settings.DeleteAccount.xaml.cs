/*
 * Handles part of the Settings page: a delete button that passes stored credentials to the account
 * deletion call, and a builder for the category list's item template. Each item shows its Name on
 * a button and carries its Id in a hidden label, which is sent to the page's selection command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using System.Net.Mail;
using System.Net.Http.Headers;
using FFImageLoading;

namespace Vallaza.ViewsPage
{
    public partial class Settings : ContentPage
    {
        private async void Delete_button_Clicked(object sender, EventArgs e)
        {
            try
            {

                // The login falls back to "0" from Preferences, and the password falls back to "0"
                // when SecureStorage returns null; failures reading secure storage land in the
                // empty catch.
                Async_delete_accounts(Preferences.Get("login", "0"), await SecureStorage.GetAsync("pass") ?? "0");

            }
            catch (Exception ex)
            {
            }
        }

        private DataTemplate CreateCategoryItemTemplate()
        {
            // The factory runs for each item, so every row gets its own frame, layout and
            // controls.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    IsClippedToBounds = true,
                    Padding = new Thickness(0),
                    CornerRadius = 10,
                    BackgroundColor = Color.Transparent
                };

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(0)
                };
                // Sets the pressed-touch highlight colour for the whole row.
                stackLayout.SetValue(global::XamEffects.TouchEffect.ColorProperty, Color.LightGray);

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
                nameButton.SetBinding(Button.TextProperty, new Binding("Name"));

                var idLabel = new Label
                {
                    FontFamily = "Lobster",
                    IsVisible = false,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    StyleId = "Id"
                };
                // The Id is bound into a label kept hidden, so it travels with the row without
                // being shown.
                idLabel.SetBinding(Label.TextProperty, new Binding("Id"));

                // The command binds to this page rather than the item, so every row invokes the
                // same page command.
                stackLayout.SetBinding(global::TouchEffect.TouchEff.CommandProperty, new Binding("ShortPressCommandSelection", source: this));
                // The parameter is the label control itself, not its text, so the command's
                // handler receives a Label and must read the bound Id from it.
                stackLayout.SetValue(global::TouchEffect.TouchEff.CommandParameterProperty, idLabel);

                stackLayout.Children.Add(nameButton);
                stackLayout.Children.Add(idLabel);
                frame.Content = stackLayout;
                return frame;
            });
        }
    }
}
