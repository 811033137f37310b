/*
 * Builds, in code, the visual tree for one product card on the AddOrders page. The card has an
 * image, a title and an HTML body in a header, a cash amount with a bonus icon, a separator line
 * and a price row with a count badge. Every value shown comes from bindings to the card's binding
 * context. Resources are looked up on the owning page first and then on the application, and the
 * image's download events go to handlers on that page, so root must be assigned before
 * LoadDataTemplate runs. Each call returns a new tree with its own name scope, so element names
 * registered per card do not clash.
 */
using Vallaza.Controls;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Vallaza.ViewsPage
{
    public partial class AddOrders : ContentPage
    {
        private sealed partial class ProductTemplate
        {
            /// <summary>
            /// Owning page; FindResource and the two image event subscriptions dereference it, so a
            /// null root makes LoadDataTemplate throw before any tree is returned.
            /// </summary>
            internal AddOrders root;

            /// <summary>
            /// Nesting is itemLayout &gt; outerFrame &gt; innerFrame &gt; contentLayout &gt; grid.
            /// The grid holds the header, cash strip, separator and price rows, and nothing is
            /// shared between calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Page resources are checked before application resources. If the key is in
                // neither, the application dictionary's indexer throws instead of returning null.
                object FindResource(string key)
                {
                    // The null check lets a page without its own dictionary fall through to the
                    // application lookup.
                    if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                    return Application.Current.Resources[key];
                }

                StackLayout itemLayout = new StackLayout
                {
                    WidthRequest = 1500,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5)
                };

                Frame outerFrame = new Frame
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    BorderColor = Color.LightGray,
                    CornerRadius = 5f,
                    IsClippedToBounds = true,
                    Margin = new Thickness(2)
                };

                Frame innerFrame = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 4f
                };

                StackLayout contentLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0, 0, 0, 10)
                };

                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // One star column spans the full width. The rows are an auto-height header, a
                // separator row exactly 1 unit tall, and an auto-height price row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 1 is fixed at 1 unit to match the separator's HeightRequest of 1.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                StackLayout headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 10, 10, 0)
                };
                // Header goes in row 0; cashLayout below has no row set, so it defaults to row 0 too
                // and overlays the header.
                Grid.SetRow(headerLayout, 0);

                Frame imageFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    CornerRadius = 5f
                };

                CachedImage productImage = new CachedImage
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0),
                    HeightRequest = 120,
                    WidthRequest = 150,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    IsVisible = true,
                    CacheType = CacheType.All,
                    LoadingPlaceholder = "image_clock"
                };
                // The resource is stored as OnPlatform<string>; the inner cast recovers that type
                // and the outer cast converts it to the current platform's string. It is used as a
                // format: with "base/{0}" and a Filename of "a.jpg", the image source becomes
                // "base/a.jpg".
                string productUrlFormat = (string)(OnPlatform<string>)FindResource("Url_product");
                // The path reaches through Images_one to its Filename, so the source only resolves
                // when Images_one is set on the item.
                productImage.SetBinding(CachedImage.SourceProperty, new Binding("Images_one.Filename", stringFormat: productUrlFormat));
                // Every card built here subscribes the same page-level handlers, so those handlers
                // receive events from all cards' images.
                productImage.Finish += root.ImageWave_Finish;
                productImage.DownloadStarted += root.ImageWave_DownloadStarted;
                imageFrame.Content = productImage;
                headerLayout.Children.Add(imageFrame);

                StackLayout textLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 150,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 1,
                    Padding = new Thickness(5),
                    Orientation = StackOrientation.Vertical
                };

                Label titleLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Meta_title"));
                textLayout.Children.Add(titleLabel);

                // With TextType.Html, Body is rendered as HTML markup rather than shown as literal
                // text.
                Label bodyLabel = new Label
                {
                    FontFamily = "Lobster",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    TextType = TextType.Html,
                    TextColor = Color.Black,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                bodyLabel.SetBinding(Label.TextProperty, new Binding("Body"));
                textLayout.Children.Add(bodyLabel);

                headerLayout.Children.Add(textLayout);
                grid.Children.Add(headerLayout);

                StackLayout cashLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 5, 0)
                };

                // EndAndExpand pushes the cash label, and the icon after it, to the right edge of
                // the strip that overlays the header.
                Label cashLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Opacity = 0.9,
                    Padding = new Thickness(5, 0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                // The "{0}" format turns Cash into text, the same form the bonus icon's trigger
                // compares against.
                cashLabel.SetBinding(Label.TextProperty, new Binding("Cash", stringFormat: "{0}"));
                cashLayout.Children.Add(cashLabel);

                Image bonusImage = new Image
                {
                    Source = ImageSource.FromFile("bonus"),
                    WidthRequest = 20,
                    HorizontalOptions = LayoutOptions.End
                };
                // When formatted Cash equals the empty string, the setter hides the bonus icon.
                // Once Cash becomes non-empty again, the trigger's setter is undone and the icon
                // reappears.
                DataTrigger noCashTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("Cash", stringFormat: "{0}"),
                    Value = ""
                };
                noCashTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                bonusImage.Triggers.Add(noCashTrigger);
                cashLayout.Children.Add(bonusImage);

                grid.Children.Add(cashLayout);

                BoxView separator = new BoxView
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    Color = (Color)FindResource("Border_color")
                };
                Grid.SetRow(separator, 1);
                grid.Children.Add(separator);

                // Opacity 0.7 on the layout also fades the price label and count badge inside it.
                StackLayout priceLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.7,
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(priceLayout, 2);

                Label priceLabel = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                // A Price of 250 displays as "250 руб.".
                priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0} руб."));
                priceLayout.Children.Add(priceLabel);

                // A corner radius of 15 with clipping on gives the count badge a rounded outline
                // around its gray background.
                Frame countFrame = new Frame
                {
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HasShadow = false,
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(0),
                    CornerRadius = 15f
                };

                StackLayout countLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };

                Label count_binding = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    Padding = new Thickness(5, 5, 5, 5),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // A Count of 3 displays as "3 шт.".
                count_binding.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0} шт."));
                countLayout.Children.Add(count_binding);

                countFrame.Content = countLayout;
                priceLayout.Children.Add(countFrame);
                grid.Children.Add(priceLayout);

                contentLayout.Children.Add(grid);
                innerFrame.Content = contentLayout;
                outerFrame.Content = innerFrame;
                itemLayout.Children.Add(outerFrame);

                // The scope is attached to the card's root, so each card registers "imageWave",
                // "stcach" and "count_binding" in its own scope. Registering the same name twice
                // in one scope throws.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(itemLayout, nameScope);
                nameScope.RegisterName("imageWave", productImage);
                // StyleId is filled with the registered name only when nothing has set it already,
                // so an existing value is kept.
                if (productImage.StyleId == null)
                {
                    productImage.StyleId = "imageWave";
                }
                // The cash strip is registered so code holding a card can look it up by name
                // within that card's scope.
                nameScope.RegisterName("stcach", cashLayout);
                if (cashLayout.StyleId == null)
                {
                    cashLayout.StyleId = "stcach";
                }
                // The count label is registered as "count_binding", the same text used as its
                // StyleId below when none is set.
                nameScope.RegisterName("count_binding", count_binding);
                if (count_binding.StyleId == null)
                {
                    count_binding.StyleId = "count_binding";
                }

                // The outer StackLayout is returned as object. It carries the name scope and
                // contains every element built above.
                return itemLayout;
            }
        }
    }
}
