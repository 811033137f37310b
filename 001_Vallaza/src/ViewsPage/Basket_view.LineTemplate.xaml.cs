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
        /// Looks up a resource on this page first and falls back to the application resources. If
        /// the key exists in neither, the application indexer throws rather than returning null.
        /// </summary>
        object Find_resource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate LoadDataTemplate()
        {
            // Builds one basket line per item: the picture and title with the HTML body, then Cash
            // with the bonus icon, a divider, and finally the price with the minus, count and plus
            // controls. All values come from bindings on the item's context.
            return new DataTemplate(() =>
            {
                // WidthRequest 1500 combined with FillAndExpand lets the line fill the list width.
                // The parent layout limits the actual width.
                StackLayout stcach1 = new StackLayout
                {
                    WidthRequest = 1500,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 0, 5, 0),
                };
                // Outer frame with a light grey border. IsClippedToBounds keeps the inner white
                // content inside the rounded corners.
                Frame frameav = new Frame
                {
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Color.LightGray,
                    CornerRadius = 5,
                    IsClippedToBounds = true,
                    Margin = 2
                };
                Frame frm_back1 = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    HasShadow = false,
                    CornerRadius = 4,
                    Margin = 0,
                };
                StackLayout stcach = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 10),
                };
                StackLayout grd2 = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 10, 10, 0),
                };
                Frame frameav1 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = 0,
                    CornerRadius = 5
                };
                // StyleId is only an identifier. Nothing here looks it up.
                FFImageLoading.Forms.CachedImage imageav = new FFImageLoading.Forms.CachedImage
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0),
                    HeightRequest = 120,
                    WidthRequest = 150,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    StyleId = "imageWave"
                };
                // The picture URL is built by putting Images_one.Filename into the "Url_product"
                // format string. If that resource has no {0} placeholder, every line would show
                // the same URL.
                imageav.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding() { StringFormat = (string)(OnPlatform<string>)Find_resource("Url_product"), Path = "Images_one.Filename" });
                imageav.IsVisible = true;
                // Parsing "All" and casting back through int gives the same value as
                // CacheType.All. The picture is cached in both memory and disk, so reused cells
                // and scrolling do not download it again.
                imageav.CacheType = (FFImageLoading.Cache.CacheType?)Convert.ToInt32(Enum.Parse(typeof(FFImageLoading.Cache.CacheType), "All"));
                // While the download runs, the local "image_clock" picture is shown.
                imageav.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("image_clock");
                imageav.Finish += ImageWave_Finish;
                imageav.DownloadStarted += ImageWave_DownloadStarted;
                frameav1.Content = imageav;
                grd2.Children.Add(frameav1);
                StackLayout stackava = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 150,
                    Opacity = 1,
                    Padding = new Thickness(5, 5, 5, 0),
                    Orientation = StackOrientation.Vertical,
                };
                Label label = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    Opacity = 3
                };
                label.SetBinding(Label.TextProperty, new Binding("Meta_title"));
                label.FontAttributes = (FontAttributes)Convert.ToInt32(Enum.Parse(typeof(FontAttributes), "Bold"));
                Label label21 = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    TextType = TextType.Html,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Opacity = 3
                };
                // Body is rendered as HTML, so tags in the description are interpreted instead of
                // being shown as text.
                label21.SetBinding(Label.TextProperty, new Binding("Body"));
                stackava.Children.Add(label);
                stackava.Children.Add(label21);
                grd2.Children.Add(stackava);
                stcach.Children.Add(grd2);
                StackLayout stackav1 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 5, 0),
                    StyleId = "stcach"
                };
                Label label2 = new Label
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
                // Bonus points are right-aligned by EndAndExpand, which pushes the icon to the far
                // right.
                label2.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0}", Path = "Cash" });
                label2.FontAttributes = (FontAttributes)Convert.ToInt32(Enum.Parse(typeof(FontAttributes), "Bold"));
                Image image1 = new Image
                {
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("bonus"),
                    WidthRequest = 20,
                    HorizontalOptions = LayoutOptions.End,
                };
                // The bonus icon hides only when the formatted Cash text equals the empty string
                // exactly. Because the value goes through "{0}", a null Cash formats to empty and
                // hides the icon. A zero Cash formats to "0" and keeps it visible.
                DataTrigger trigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding() { StringFormat = "{0}", Path = "Cash" },
                    Value = ""
                };
                trigger.Setters.Add(new Setter
                {
                    Property = Image.IsVisibleProperty,
                    Value = (System.Boolean)Convert.ChangeType("False", typeof(System.Boolean))
                });
                image1.Triggers.Add(trigger);
                stackav1.Children.Add(label2);
                stackav1.Children.Add(image1);
                stcach.Children.Add(stackav1);
                // The divider colour comes from the "Border_color" resource. The cast fails if
                // that resource is not a Color.
                BoxView boxv = new BoxView
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    Color = (Color)Find_resource("Border_color")
                };
                stcach.Children.Add(boxv);
                StackLayout grd3 = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 1,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                Label Price = new Label()
                {
                    FontFamily = "Lobster",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Opacity = 3
                };
                // Price is shown with "руб." appended directly, for example 250 becomes "250руб.".
                Price.SetBinding(Label.TextProperty, new Binding { StringFormat = "{0}руб.", Path = "Price" });
                Price.FontAttributes = (FontAttributes)Convert.ToInt32(Enum.Parse(typeof(FontAttributes), "Bold"));
                grd3.Children.Add(Price);
                //фрейм для кнопок упавления колличеством
                Frame frame2av1 = new Frame
                {
                    HasShadow = false,
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    CornerRadius = 20
                };
                StackLayout control = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.LightGray,
                    Padding = 0,
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal
                };
                Button dell = new Button()
                {
                    FontFamily = "Lobster",
                    Text = "-",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 25,
                    BackgroundColor = Color.LightGray,
                };
                // Minus and plus both carry the line's Variants as CommandParameter. The click
                // handlers receive the button as sender, so they can read which variant to change
                // without a Command.
                dell.SetBinding(Button.CommandParameterProperty, new Binding { Path = "Variants" });
                // Handlers are attached inside the template factory, so every realised cell
                // subscribes. Cells are built from this template, so the handlers must work out
                // the line from the sender and not from page state.
                dell.Clicked += Dell_var_korz;
                Label count = new Label()
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = (FontAttributes)Convert.ToInt32(Enum.Parse(typeof(FontAttributes), "Bold")),
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "count_binding"
                };
                // The count text follows the item's Count. It refreshes only if the item raises
                // change notification.
                count.SetBinding(Label.TextProperty, new Binding { Path = "Count" });
                Button add = new Button()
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
                add.SetBinding(Button.CommandParameterProperty, new Binding { Path = "Variants" });
                // The trigger compares Value = "0" with the bound Stock. It matches only when
                // Stock converts to the string "0", so a zero stock disables plus. A negative
                // stock, or a stock of another type that does not convert, leaves the button
                // enabled.
                DataTrigger cart_plas = new DataTrigger(typeof(Button))
                {
                    Value = "0",
                    Binding = new Binding { Path = "Stock" }
                };
                // While the trigger is active it overrides IsEnabled. Once Stock changes away from
                // "0", the button returns to its previous enabled state.
                cart_plas.Setters.Add(new Setter
                {
                    Property = Button.IsEnabledProperty,
                    Value = (System.Boolean)Convert.ChangeType(false, typeof(System.Boolean)),
                });
                add.Triggers.Add(cart_plas);
                add.Clicked += Add_var_korz;
                // Children are added in this order so the layout reads minus, count, plus from
                // left to right.
                control.Children.Add(dell);
                control.Children.Add(count);
                control.Children.Add(add);
                frame2av1.Content = control;
                grd3.Children.Add(frame2av1);
                stcach.Children.Add(grd3);
                // The content is nested from inside out: stcach, then frm_back1, then frameav,
                // then stcach1. The outermost layout is returned as the cell view.
                frm_back1.Content = stcach;
                frameav.Content = frm_back1;
                stcach1.Children.Add(frameav);
                // The row's own name scope, where the plus and minus handlers find its count and
                // its plus button.
                INameScope names = new NameScope();
                NameScope.SetNameScope(stcach1, names);
                names.RegisterName("count_binding", count);
                names.RegisterName("addbask", add);
                return stcach1;
            });
        }
	}
}
