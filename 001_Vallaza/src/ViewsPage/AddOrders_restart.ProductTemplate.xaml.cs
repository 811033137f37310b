/*
 * Builds in code the view tree for one product entry, as part of the AddOrders_restart page class.
 * LoadDataTemplate creates a fresh set of nested frames, stack layouts and a three-row grid on
 * each call, with no state kept between calls. It binds the controls to the properties
 * Images_one.Filename, Meta_title, Body, Cash, Price and Count of whatever object becomes the
 * view's binding context. The image's download events go to handlers on the page itself.
 */
using System;
using System.Linq;
using System.Net.Http;
using Vallaza.Controls;
using Plugin.Toast;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    public partial class AddOrders_restart : ContentPage
    {
        /// <summary>
        /// Returns the outer StackLayout typed as object, so the method fits a delegate of type
        /// Func&lt;object&gt;. Every control is a local created inside the call, so no two results
        /// share views and each can get its own binding context.
        /// </summary>
        object LoadDataTemplate()
        {
            #region Create DataTemplate Grid
            // Row 0 holds the image, title and body. Row 1 is a one-unit strip for the separator.
            // Row 2 holds the price and count line. The two Auto rows size to their content.
            var MainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                Margin = new Thickness(0,0,0,0),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(1) },
                        new RowDefinition { Height = GridLength.Auto }
                    }
            };
            #endregion

            #region Create StackLayout

            // Create first cell
            var TopCell = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 10, 10, 0) };
            // Create sub-cell for image
            var ImageCell = new Frame() { BackgroundColor = Color.Transparent,
                IsClippedToBounds= true,
                HasShadow = false,
                Padding = new Thickness(0, 0, 0, 0),
                CornerRadius = 5};
            // Create Image
            var productImage = new FFImageLoading.Forms.CachedImage
            {
                StyleId = "imageWave",
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 120.0,
                WidthRequest = 150.0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                IsVisible = true,
                CacheType = FFImageLoading.Cache.CacheType.All,
                LoadingPlaceholder = "image_clock",

            };
            // The resource Url_product is cast to OnPlatform<string>, then to string, which picks
            // the value for the running platform. That value serves as the StringFormat, so
            // Filename is put into its {0}. For example, a format "X{0}" and a filename "a.jpg"
            // give "Xa.jpg" as the image source.
            productImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Images_one.Filename", stringFormat: (string)(OnPlatform<string>)Application.Current.Resources["Url_product"]));
            // Set Event and Action
            productImage.Finish += ImageWave_Finish;
            // Every created entry subscribes the same page handlers, so they fire for the image in
            // each entry. The handlers' sender identifies which CachedImage raised the event.
            productImage.DownloadStarted += ImageWave_DownloadStarted;
            // Add Image to Cell
            ImageCell.Content = productImage;
            // Add cell to stackLayot
            TopCell.Children.Add(ImageCell);

            // Create two new cell
            var MiddleCell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 150.0,
                Opacity = 1,
                Padding = new Thickness(5),
                Orientation = StackOrientation.Vertical
            };

            // Create Label
            var MetaTitleLabel = new Label
            {
                FontFamily = "Lobster",
                TextColor = Color.Black,
                Opacity = 3,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            // Meta_title is resolved against the binding context given to the returned view, not
            // against the page.
            MetaTitleLabel.SetBinding(Label.TextProperty, new Binding("Meta_title"));
            // Add first Label
            MiddleCell.Children.Add(MetaTitleLabel);
            // Create new Label
            var BodyTitleLabel = new Label
            {
                FontFamily = "Lobster",
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextType = TextType.Html,
                TextColor = Color.Black,
                Opacity = 3,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // With TextType.Html, markup in Body is rendered as formatted text rather than shown
            // as raw tags.
            BodyTitleLabel.SetBinding(Label.TextProperty, new Binding("Body"));
            // Add label
            MiddleCell.Children.Add(BodyTitleLabel);

            // Add Middle Cell to Cell
            TopCell.Children.Add(MiddleCell);

            // Add top cell to grid
            MainGrid.Children.Add(TopCell, 0, 0);


            // Create Bottom Cell
            var BottomCell = new StackLayout { StyleId = "stcach", Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 0)};
            // Create Label 
            var cashLabel = new Label
            {
                FontFamily = "Lobster",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Opacity = 0.9,
                Padding = new Thickness(5, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };
            // EndAndExpand takes the spare width in the horizontal BottomCell, which pushes the
            // cash text and the bonus icon after it to the right edge.
            cashLabel.SetBinding(Label.TextProperty, new Binding("Cash", stringFormat: "{0}"));
            // The DataTrigger below compares Cash, formatted the same way, with an empty string.
            // When they match, the bonus icon is hidden, so the icon shows only while the
            // formatted cash text is non-empty.
            BottomCell.Children.Add(cashLabel);
            // Create nesw Image
            var bonusImage = new Image
            {
                Source = "bonus",
                WidthRequest = 20.0,
                HorizontalOptions = LayoutOptions.End,
                Triggers = { new DataTrigger(typeof(Image)) { Binding = new Binding("Cash", stringFormat: "{0}"), Value = "", Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } } } }
            };
            // This is added without a row or column, so Grid puts BottomCell at row 0, column 0.
            // That is the same cell as TopCell, and the two layouts overlap there.
            BottomCell.Children.Add(bonusImage);
            // Add bottom cell (Label and image) to grid

            MainGrid.Children.Add(BottomCell);


            #endregion
            #region Create Grid

            // Create separator line
            var separator = new BoxView
            {
                Color = (Color)Application.Current.Resources["Border_color"],
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1
            };
            // The separator is placed in row 1, whose fixed height of 1 matches the BoxView's
            // HeightRequest. The Margin insets it by 10 on each side.
            MainGrid.Children.Add(separator, 0, 1);

            // This horizontal strip holds the price on the left and the count pill on the right.
            // Its Opacity of 0.7 dims both.
            var childView = new StackLayout { Padding = new Thickness(10, 0, 10, 0), Opacity=0.7, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
            // Grid.SetRow is called before the single-argument Children.Add, which reads the
            // attached row. Without this call the strip would default to row 0 and overlap the top
            // content.
            Grid.SetRow(childView, 2);
            MainGrid.Children.Add(childView);
            
 

            // Create bottom left Label of Currency (Price)
            var priceLabel = new Label
            {
                FontFamily = "Lobster",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 3,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            // The price gets a rouble suffix. For example, Price 250 displays as "250 руб.".
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0} руб."));
            // The price uses LayoutOptions.Start, while the count frame added next uses
            // EndAndExpand. The frame's expansion takes the remaining width, keeping the price at
            // the left and the pill at the right.
            childView.Children.Add(priceLabel);

            // Create bottom layot
            var bottomFrame = new Frame() { BackgroundColor = Color.LightGray,
                HasShadow = false,
                Padding = new Thickness(0, 0, 0, 0),
                CornerRadius = 15,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsClippedToBounds = true
            };
            // Create background
            var backgroundCoolor = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0,0,0,0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // Create label
            var bottomLabel = new Label
            {
                StyleId = "count_binding",
                FontFamily = "Lobster",
                TextColor = Color.Black,
                Padding = new Thickness(5, 5, 5, 5),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The count gets a pieces suffix. For example, Count 3 displays as "3 шт.". The label
            // sits inside a light-gray stack within a frame with corner radius 15 and
            // IsClippedToBounds set, so it renders as a rounded pill.
            bottomLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0} шт."));
            // Add label to background
            backgroundCoolor.Children.Add(bottomLabel);
            // Add background to frame
            bottomFrame.Content = backgroundCoolor;
            // Add bottom frame to child
            childView.Children.Add(bottomFrame);

            // Create white background around the grid
            var WhiteLayout = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(0, 0, 0, 10) };
            // The white StackLayout gives the grid a white background and 10 units of bottom
            // padding below the price row.
            WhiteLayout.Children.Add(MainGrid);

            // Create inner frame
            var InnerFrame = new Frame() { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0), HasShadow = false, CornerRadius = 4 };
            // The inner frame has zero padding and corner radius 4, and it carries the white
            // layout.
            InnerFrame.Content = WhiteLayout;

            // Create Content
            var ContentWiev = new Frame()
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                BorderColor = Color.LightGray,
                CornerRadius = 5,
                IsClippedToBounds = true,
                Margin = new Thickness(2)
            };
            // The outer frame adds the light-gray border, corner radius 5 with clipping, and a
            // margin of 2 around the inner frame.
            ContentWiev.Content = InnerFrame;

            // Create root layout
            var RootLayout = new StackLayout { WidthRequest = 1500.0, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5) };
            // The root StackLayout adds a margin of 5 around the bordered card and is the only
            // view handed back to the caller.
            RootLayout.Children.Add(ContentWiev);
            // The whole tree is rebuilt on every call. Changes to the layout therefore take effect
            // for each entry created afterwards.
            return RootLayout;

            #endregion
        }
    }
}
