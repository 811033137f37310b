/*
 * Builds the basket list's row template in code: a DataTemplate whose factory creates a fresh view
 * tree for every realized row and binds its controls to the row item's Images_one.Filename,
 * Meta_title, Body, Cash, Price, Count, Stock and Variants. Resource values come through
 * Find_resource, which tries the page's own Resources before the application's. The minus and plus
 * buttons carry the item's Variants as CommandParameter and raise Dell_var_korz and Add_var_korz.
 * Each row root gets a private name scope holding its count label and plus button, so those can be
 * found per row.
 */
using Vallaza.Models;
using Rg.Plugins.Popup.Services;
using Refractored.XamForms.PullToRefresh;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using System.Net.Http;
using Plugin.Toast;
using System.IO;

namespace Vallaza.ViewsPage
{
	public partial class Basket_view : ContentPage
	{
        /// <summary>
        /// Page-level resources win over application-level ones with the same key. The null check
        /// guards the case where the page has no dictionary. A key found in neither dictionary
        /// makes the application indexer throw instead of returning null.
        /// </summary>
        object Find_resource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The lambda runs once for each row the list realizes, so every row gets its own controls,
        /// bindings, event subscriptions and resource lookups.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Root of the row; WidthRequest is only a request and the parent list decides the
                // final width, with 5 units of margin on each side.
                StackLayout itemLayout = new StackLayout
                {
                    WidthRequest = 1500,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 0, 5, 0),
                };
                // Draws the light gray rounded border; clipping keeps the inner content inside the
                // radius-5 corners.
                Frame outerFrame = new Frame
                {
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Color.LightGray,
                    CornerRadius = 5,
                    IsClippedToBounds = true,
                    Margin = 2
                };
                // Radius 4, one less than the outer frame's 5, so the inner corners sit inside the
                // border drawn around them.
                Frame innerFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    HasShadow = false,
                    CornerRadius = 4,
                    Margin = 0,
                };
                StackLayout contentLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 10),
                };
                // Horizontal row holding the product image on the left and the text column on the
                // right.
                StackLayout headerLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 10, 10, 0),
                };
                Frame imageFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = 0,
                    CornerRadius = 5
                };
                FFImageLoading.Forms.CachedImage productImage = new FFImageLoading.Forms.CachedImage
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0),
                    HeightRequest = 120,
                    WidthRequest = 150,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    StyleId = "imageWave"
                };
                // The Url_product resource is cast to OnPlatform<string>, whose conversion to
                // string picks the current platform's value, and the filename is put into that
                // format's {0} placeholder. The cast throws if the resource is of another type.
                productImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding() { StringFormat = (string)(OnPlatform<string>)Find_resource("Url_product"), Path = "Images_one.Filename" });
                productImage.IsVisible = true;
                // CacheType.All caches in memory and on disk, and image_clock is shown until
                // loading ends. The Finish and DownloadStarted handlers are subscribed separately
                // by every realized row.
                productImage.CacheType = FFImageLoading.Cache.CacheType.All;
                productImage.LoadingPlaceholder = "image_clock";
                productImage.Finish += ImageWave_Finish;
                productImage.DownloadStarted += ImageWave_DownloadStarted;
                imageFrame.Content = productImage;
                headerLayout.Children.Add(imageFrame);
                StackLayout textLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 150,
                    Opacity = 1,
                    Padding = new Thickness(5, 5, 5, 0),
                    Orientation = StackOrientation.Vertical,
                };
                // Opacity is clamped to the 0 to 1 range, so 3 acts as fully opaque, here and on
                // the other labels.
                Label titleLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    Opacity = 3
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Meta_title"));
                titleLabel.FontAttributes = FontAttributes.Bold;
                // TextType.Html makes the platform render Body as HTML markup rather than as
                // literal text.
                Label bodyLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    TextType = TextType.Html,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Opacity = 3
                };
                bodyLabel.SetBinding(Label.TextProperty, new Binding("Body"));
                textLayout.Children.Add(titleLabel);
                textLayout.Children.Add(bodyLabel);
                headerLayout.Children.Add(textLayout);
                contentLayout.Children.Add(headerLayout);
                StackLayout cashLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 5, 0),
                    StyleId = "stcach"
                };
                Label cashLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Opacity = 0.9,
                    Padding = new Thickness(5,0,0,0)
                };
                // The "{0}" format turns Cash into its string form for display.
                cashLabel.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0}", Path = "Cash" });
                cashLabel.FontAttributes = FontAttributes.Bold;
                Image bonusImage = new Image
                {
                    Source = "bonus",
                    WidthRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                };
                // The same "{0}" binding makes the trigger compare Cash's formatted string; when
                // it equals the empty string the bonus icon is hidden, and the icon is shown again
                // once Cash formats to anything else.
                DataTrigger trigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding() { StringFormat = "{0}", Path = "Cash" },
                    Value = ""
                };
                // Convert.ChangeType parses the text "False" into the boolean false used by the
                // setter.
                trigger.Setters.Add(new Setter
                {
                    Property = Image.IsVisibleProperty,
                    Value = (System.Boolean)Convert.ChangeType("False", typeof(System.Boolean))
                });
                bonusImage.Triggers.Add(trigger);
                cashLayout.Children.Add(cashLabel);
                cashLayout.Children.Add(bonusImage);
                contentLayout.Children.Add(cashLayout);
                // Thin horizontal rule between the cash row and the price row; the cast throws if
                // Border_color is not a Color resource.
                BoxView separator = new BoxView
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    Color = (Color)Find_resource("Border_color")
                };
                contentLayout.Children.Add(separator);
                StackLayout priceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 1,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                Label priceLabel = new Label()
                {
                    FontFamily = "Lobster",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Opacity = 3
                };
                // The price is shown with "руб." appended directly, for example 250 becomes "250руб.".
                priceLabel.SetBinding(Label.TextProperty, new Binding { StringFormat = "{0}руб.", Path = "Price" });
                priceLabel.FontAttributes = FontAttributes.Bold;
                priceLayout.Children.Add(priceLabel);
                //фрейм для кнопок упавления колличеством
                Frame countFrame = new Frame
                {
                    HasShadow = false,
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    CornerRadius = 20
                };
                StackLayout countLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal
                };
                Button minusButton = new Button()
                {
                    FontFamily = "Lobster",
                    Text = "-",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 25,
                    BackgroundColor = Color.LightGray,
                };
                // Each button passes the row item's Variants as its CommandParameter, which is how
                // the handler can know which item was pressed.
                minusButton.SetBinding(Button.CommandParameterProperty, new Binding { Path = "Variants" });
                minusButton.Clicked += Dell_var_korz;
                // StyleId matches the name count_binding registered for this label in the row's
                // name scope below.
                Label countLabel = new Label()
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "count_binding"
                };
                // The countLabel text follows the item's Count. It refreshes only if the item raises
                // change notification.
                countLabel.SetBinding(Label.TextProperty, new Binding { Path = "Count" });
                Button plusButton = new Button()
                {
                    FontFamily = "Lobster",
                    Text = "+",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 25,
                    BackgroundColor = Color.LightGray,
                    StyleId = "addbask"
                };
                plusButton.SetBinding(Button.CommandParameterProperty, new Binding { Path = "Variants" });
                // While Stock matches "0" the plus button is disabled, so an item out of stock
                // can't be increased from this row. When Stock changes to another value the
                // trigger lifts its setter and the button is enabled again.
                DataTrigger plusTrigger = new DataTrigger(typeof(Button))
                {
                    Value = "0",
                    Binding = new Binding { Path = "Stock" }
                };
                plusTrigger.Setters.Add(new Setter
                {
                    Property = Button.IsEnabledProperty,
                    Value = (System.Boolean)Convert.ChangeType(false, typeof(System.Boolean)),
                });
                plusButton.Triggers.Add(plusTrigger);
                plusButton.Clicked += Add_var_korz;
                // Order inside the pill is minus, count, plus, from left to right.
                countLayout.Children.Add(minusButton);
                countLayout.Children.Add(countLabel);
                countLayout.Children.Add(plusButton);
                countFrame.Content = countLayout;
                priceLayout.Children.Add(countFrame);
                contentLayout.Children.Add(priceLayout);
                // The content is nested from inside out: contentLayout, then innerFrame, then outerFrame,
                // then itemLayout. The outermost layout is returned as the cell view.
                innerFrame.Content = contentLayout;
                outerFrame.Content = innerFrame;
                itemLayout.Children.Add(outerFrame);
                // The row's own name scope, where the plus and minus handlers find its countLabel and
                // its plus button.
                INameScope names = new NameScope();
                // Setting the scope on itemLayout keeps the lookup inside one row. A single shared
                // scope would fail, because every row registers the same two names and registering
                // a name twice in one scope throws.
                NameScope.SetNameScope(itemLayout, names);
                names.RegisterName("count_binding", countLabel);
                names.RegisterName("addbask", plusButton);
                // The list sets the row item as BindingContext on this root, and the child
                // controls inherit it, so each binding above resolves against that item.
                return itemLayout;
            });
        }
	}
}
