/*
 * Lists one category's products as cards and lets the user change a basket stored in a local
 * SQLite database. The constructor wires a filter panel that slides in from the left, footer tabs
 * that navigate through the root MainPage, and a command that the side category list fires.
 * OnAppearing reads categories and their children from local tables, binds the side panel, then
 * reloads the product list. Card buttons change basket rows, either through
 * InternetConnectGetPost.product_add_basket or with direct SQL, and then reload the list so each
 * card's triggers read the new state. LoadProductTemplate builds a card in code, bound to
 * Product_view_class fields, and the card's picker swaps its variant through Select_picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Vallaza.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading.Forms;
using SQLite;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Product_view : ContentPage
    {
        /// <summary>
        /// Uses an as-cast, so it is null when the application's main page is not a MainPage, and a
        /// footer tap would then fail when it calls NavigateFromMenu.
        /// </summary>
        [Obsolete]
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Set once in the constructor from the platform's ISQLiteConnector service, and shared by
        /// every query and basket change on this page.
        /// </summary>
        readonly SQLiteAsyncConnection _connection;

        /// <summary>
        /// The category whose products are listed, from Preferences "children_id".
        /// </summary>
        int parents_id_chil;

        /// <summary>
        /// The bonus column, added to the product queries only when an account exists.
        /// </summary>
        string cash_price = "";

        /// <summary>
        /// A square page counts as portrait, so equal sides give AspectFill in ImageWave_Finish.
        /// </summary>
        bool IsPortrait => Height >= Width;

        ICommand shortPressCommandSelection;
        /// <summary>
        /// The setter raises PropertyChanged with this property's name, so anything bound to the
        /// command picks up a replacement.
        /// </summary>
        public ICommand ShortPressCommandSelection
        {
            get => shortPressCommandSelection;
            set
            {
                shortPressCommandSelection = value;
                OnPropertyChanged();
            }
        }

        public Product_view()
        {
            InitializeComponent();
            // The slide is not awaited. The panel starts moving 500 units to the left while
            // opacity 0 hides it at once, so it never shows at its default position.
            FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;
            // The connection has to exist before OnAppearing, because every query there and in the
            // handlers goes through it.
            _connection = DependencyService.Get<App.ISQLiteConnector>().GetConnection();
            // Click_categories sets SelectedItem on children_view, and that change comes back
            // through this handler.
            children_view.SelectionChanged += Categories_List_left_SelectionChanged;
            // Command passes its parameter as the sender. OnItemSelected_list casts that to Label,
            // so the parameter must be a Label whose Text is a whole number.
            ShortPressCommandSelection = new Command(OnItemSelected_list);

            var tapHome = new TapGestureRecognizer();
            // The overlay is made opaque and visible before it slides in, so the user sees it
            // while it moves to x = 0.
            tapHome.Tapped += async (sender, e) =>
            {
                FilterOverlay.Opacity = 1;
                FilterOverlay.IsVisible = true;
                await FilterOverlay.TranslateTo(0, 0);
            };
            stckHome.GestureRecognizers.Add(tapHome);
            // Each footer view gets its own tap recognizer, which passes the given number to
            // NavigateFromMenu.
            Footer_tap(stckOrders, 9);
            Footer_tap(stckIvents, 1);
            Footer_tap(stckBascket, 7);
        }

        /// <summary>
        /// The lambda captures page, and RootPage is read at tap time rather than when the handler
        /// is wired.
        /// </summary>
        void Footer_tap(View tab, int page)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => RootPage.NavigateFromMenu(page);
            tab.GestureRecognizers.Add(tap);
        }

        protected override async void OnAppearing()
        {
            // Every return to the page reloads the list and the category panel from the local
            // tables.
            cash_price = _connection.QueryAsync<Account>("select * from account").Result.Count > 0
                ? ",substr((select price from Variants where product_id = product.id order by price)/100.0*product.cash,1,INSTR((select price from Variants where product_id = product.id order by price)/100.0*product.cash, '.')-1) as cash"
                : "";
            // Each Result waits for its query, so every category's Children list is filled before
            // the side panel is bound on the next lines.
            var categories = _connection.QueryAsync<Categories>("SELECT * FROM categories").Result;
            foreach (var category in categories)
                category.Children = _connection.QueryAsync<Categories_children>("SELECT * FROM categories_children where parent_id=?", category.Id).Result;
            Categories_List_left.ItemsSource = categories;
            // The product list reloads only after the side panel has its categories.
            await GetCategoriesList();
        }

        async void called(object sender, EventArgs e)
        {
            // Shows called_view as an Rg.Plugins.Popup popup above this page.
            await Navigation.PushPopupAsync(new called_view());
        }

        async void OnSwiped(object sender, EventArgs e)
        {
            // Reverses the opening: it slides the panel back to x = -500 and then hides it with
            // opacity. IsVisible stays true.
            await FilterOverlay.TranslateTo(-500, 0);
            FilterOverlay.Opacity = 0;
        }

        /// <summary>
        /// A category of the side panel lists its products on this page.
        /// </summary>
        async void OnItemSelected_list(object Sender)
        {
            // OnSwiped is async void and is not awaited, so the panel closes while the list
            // reloads.
            OnSwiped(Sender, EventArgs.Empty);
            // Convert.ToInt32 throws on text that is not a number. Xamarin.Essentials Preferences
            // keeps the value after the app closes, so the last chosen category is still stored on
            // the next launch.
            Preferences.Set("children_id", Convert.ToInt32(((Label)Sender).Text));
            await GetCategoriesList();
        }

        /// <summary>
        /// A chip of the children strip becomes the strip's selection, which filters the list.
        /// </summary>
        void Click_categories(object sender, EventArgs e)
        {
            // The chip's BindingContext is its own item in the strip. Tapping the chip that is
            // already selected leaves SelectedItem unchanged, so no selection change follows.
            children_view.SelectedItem = ((BindableObject)sender).BindingContext;
        }

        #region click events

        /// <summary>
        /// Adds the card's variant to the basket, or raises the count of its basket line, then
        /// reloads the list so the card shows it is in the basket.
        /// </summary>
        async void add_korz(object sender, EventArgs e)
        {
            // CommandParameter is bound to the card's Variant_id, so the variant added is the one
            // the card currently shows, which the picker may have changed.
            await InternetConnectGetPost.product_add_basket(((Button)sender).CommandParameter.ToString());
            await GetCategoriesList();
        }

        /// <summary>
        /// Takes one of the card's variant from the basket; the line goes at a count of 1, and
        /// with the product's last line the product is no longer flagged as in the basket.
        /// </summary>
        async void Button_OnTapped_min(object sender, EventArgs args)
        {
            // This is the same Variant_id binding that but_add and Button_pl use, so all three
            // buttons act on the card's current variant.
            string variant_id = ((Button)sender).CommandParameter.ToString();
            // The order of these three statements matters. The delete removes only the line the
            // decrement brought below 1; for example, count 2 becomes 1 and stays, while count 1
            // becomes 0 and is deleted.
            await _connection.ExecuteAsync("update basket set count=count-1 where variants=?", variant_id);
            await _connection.ExecuteAsync("delete from basket where variants=? and count<1", variant_id);
            // This runs after the delete, so the product's flag clears only when no basket line
            // with its id_product is left.
            await _connection.ExecuteAsync("update product set add_basket=False where id in (select product_id from variants where id=?) and id not in (select id_product from basket)", variant_id);
            await GetCategoriesList();
        }

        /// <summary>
        /// Adds one more of the card's variant to the basket.
        /// </summary>
        async void Button_OnTapped_plus(object sender, EventArgs args)
        {
            string variant_id = ((Button)sender).CommandParameter.ToString();
            // Adding uses the same call as add_korz, so whatever that method does for an existing
            // line also happens here.
            await InternetConnectGetPost.product_add_basket(variant_id);
            await GetCategoriesList();
        }

        #endregion

        #region Wave

        /// <summary>
        /// The aspect is set when each image finishes loading, using the page's proportions at that
        /// moment: AspectFill when portrait, AspectFit when landscape.
        /// </summary>
        void ImageWave_Finish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            if (IsPortrait)
                ((CachedImage)sender).Aspect = Aspect.AspectFill;
            else
                ((CachedImage)sender).Aspect = Aspect.AspectFit;
        }

        private void ImageWave_DownloadStarted(object sender, CachedImageEvents.DownloadStartedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the product card of the list in code. The rows are image 250, title 45, border
        /// 1, description auto, and price 50.
        /// </summary>
        object LoadProductTemplate()
        {
            RowDefinitionCollection rowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition(){Height=new GridLength(250)},
                new RowDefinition(){Height=new GridLength(45)},
                new RowDefinition(){Height=new GridLength(1)},
                new RowDefinition(){Height=GridLength.Auto},
                new RowDefinition(){Height=new GridLength(50)},
            };

            // With CacheType.All, FFImageLoading caches the image both in memory and on disk.
            // image_clock shows until the download finishes and the Finish handler runs.
            FFImageLoading.Forms.CachedImage productImage = new CachedImage
            {
                StyleId="imageWave",
                HorizontalOptions=LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.FillAndExpand,
                Aspect=Aspect.AspectFill,
                IsVisible=true,
                Margin=0,
                CacheType=FFImageLoading.Cache.CacheType.All,
                LoadingPlaceholder="image_clock",
            };
            // The OnPlatform cast picks the value of the Url_product resource for the running
            // platform. The binding inserts the product's Images value into that string as its
            // format, and the result becomes the image source.
            productImage.SetBinding(CachedImage.SourceProperty, new Binding("Images") { StringFormat = (string)(OnPlatform<string>)Application.Current.Resources["Url_product"] });
            productImage.Finish += ImageWave_Finish;
            productImage.DownloadStarted += ImageWave_DownloadStarted;

            Label Title = new Label
            {
                FontFamily="Lobster",
                TextColor = Color.Black,
                FontSize=Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment=TextAlignment.Center,
                HorizontalOptions=LayoutOptions.Start,
                BackgroundColor=Color.Transparent,
                Opacity=0.9,
                Padding=new Thickness(5,0,5,0),
                FontAttributes=FontAttributes.Bold,
            };
            // Title and StackCach both sit in grid row 1. The title stays at the start, and Cach's
            // EndAndExpand pushes the bonus amount and icon toward the end.
            Title.SetBinding(Label.TextProperty, new Binding("Meta_title"));
            Grid.SetRow(Title, 1);

            StackLayout StackCach = new StackLayout
            {
                StyleId="stcach",
                Orientation=StackOrientation.Horizontal,
                Padding=new Thickness(0,0,5,0),
            };
            Grid.SetRow(StackCach, 1);

            Label Cach = new Label
            {
                FontFamily="Lobster",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Opacity = 0.9,
                Padding=new Thickness(5,0,0,0),
                FontAttributes=FontAttributes.Bold,
            };
            // Cach shows the product's Cash value, which the bonus column in cash_price supplies
            // when an account exists.
            Cach.SetBinding(Label.TextProperty, new Binding("Cash") { StringFormat = "{0}" });
            Grid.SetRow(Cach, 1);

            Image Bonus = new Image
            {
                Source = "bonus",
                WidthRequest=20,
                HorizontalOptions=LayoutOptions.End,
                Triggers =
                {
                    new DataTrigger(typeof(Image))
                    {
                        // Hides the bonus icon whenever Cash, formatted as text, is empty, so the
                        // icon appears only next to a bonus amount.
                        Binding = new Binding("Cash"){StringFormat="{0}"}, Value = "",
                        Setters =
                        {
                            new Setter  (){ Property = Image.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            Grid.SetRow(Bonus, 1);

            StackCach.Children.Add(Cach);
            StackCach.Children.Add(Bonus);

            BoxView Border = new BoxView
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions=LayoutOptions.Fill,
                HeightRequest = 1,
                Color=(Color)Application.Current.Resources["Border_color"],
            };
            Grid.SetRow(Border, 2);

            // TextType.Html makes the label render Body as HTML markup rather than literal text.
            Label Description = new Label
            {
                FontFamily = "Lobster",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Opacity = 3,
                Margin=new Thickness(20,0,20,0),
                TextType = TextType.Html,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
            };
            Description.SetBinding(Label.TextProperty, new Binding("Body") { StringFormat = "{0}" });
            Grid.SetRow(Description, 3);

            Label Price_lbl = new Label
            {
                StyleId = "Price",
                FontFamily="Lobster",
                VerticalTextAlignment=TextAlignment.Center,
                Margin=new Thickness(10,0,0,0), HorizontalOptions=LayoutOptions.Start,
                BackgroundColor=Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Button_Orange_back"],
            };
            // A Price of 250 displays as "250 руб.". Select_picker replaces Price when another
            // variant is picked.
            Price_lbl.SetBinding(Label.TextProperty, new Binding("Price") { StringFormat = "{0} руб." });

            Button Button_min = new Button
            {
                StyleId = "Button_min",
                FontFamily = "Lobster", Text="-", WidthRequest=30, HeightRequest=30, IsVisible=false, VerticalOptions=LayoutOptions.Center,
                Padding=new Thickness(0),
                CornerRadius=25,
                BackgroundColor=(Color)Application.Current.Resources["Button_Orange_back"],
                TextColor=(Color)Application.Current.Resources["Button_Orange_text"],
                Triggers =
                {
                    new DataTrigger(typeof(Button))
                    {
                        // The minus and plus buttons are created hidden, and this trigger also
                        // keeps them hidden while Enable_price matches "False".
                        Binding = new Binding("Enable_price"), Value="False",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            // Both count buttons take the card's Variant_id as their parameter, just as but_add
            // does.
            Button_min.Clicked += Button_OnTapped_min;
            Button_min.SetBinding(Button.CommandParameterProperty, new Binding("Variant_id"));

            Button Button_pl = new Button
            {
                StyleId = "Button_pl",
                FontFamily = "Lobster", Text="+", WidthRequest=30, HeightRequest=30, IsVisible=false, VerticalOptions=LayoutOptions.Center,
                CornerRadius=25,
                Padding=new Thickness(0),
                BackgroundColor=(Color)Application.Current.Resources["Button_Orange_back"],
                TextColor=(Color)Application.Current.Resources["Button_Orange_text"],
                Triggers =
                {
                    new DataTrigger(typeof(Button))
                    {
                        Binding = new Binding("Enable_price"),Value="False",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            Button_pl.Clicked += Button_OnTapped_plus;
            Button_pl.SetBinding(Button.CommandParameterProperty, new Binding("Variant_id"));

            StackLayout count_buttons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    Button_min,
                    Button_pl,
                }
            };

            Label Weight_lbl = new Label
            {
                StyleId = "Weight",
                FontFamily="Lobster",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor=Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["Button_Orange_back"],
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        // Weight_lbl hides when Enable_price matches "True", and the picker hides
                        // when it matches "False". For those two values the card therefore shows
                        // either the fixed weight or the variant chooser, never both.
                        Binding = new Binding("Enable_price"),Value="True",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            Weight_lbl.SetBinding(Label.TextProperty, new Binding("Weight"));

            Picker variantPicker = new Picker
            {
                StyleId = "ccc",
                ItemDisplayBinding=new Binding("Weight"),
                TitleColor = (Color)Application.Current.Resources["Button_Orange_back"],
                HorizontalOptions=LayoutOptions.EndAndExpand,
                VerticalTextAlignment=TextAlignment.Center,
                TextColor= (Color)Application.Current.Resources["Button_Orange_back"],
                Triggers =
                {
                    new DataTrigger(typeof(Picker))
                    {
                        Binding = new Binding("Enable_price"),Value="False",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            // The picker lists the product's Variants by their Weight. Its Title is bound to the
            // product's Weight, so before any pick it shows the current variant's weight.
            variantPicker.SelectedIndexChanged += Select_picker;
            variantPicker.SetBinding(Picker.TitleProperty, new Binding("Weight"));
            variantPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Variants"));

            StackLayout cash_bonus = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    Price_lbl,
                    count_buttons,
                    Weight_lbl,
                    variantPicker,
                }
            };
            Grid.SetRow(cash_bonus, 4);

            // With Add_basket at "1", the button reads "В КОРЗИНЕ" and is disabled, so the product
            // cannot be added again from this card. With Stock at "0", it turns light gray, reads
            // "Нет в наличии" and is also disabled.
            Button but_add = new Button
            {
                StyleId = "but_add",
                FontFamily="Lobster", Text="В КОРЗИНУ",
                HorizontalOptions=LayoutOptions.FillAndExpand,
                CornerRadius=10,
                Margin = new Thickness(10, 0, 10, 5),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                Triggers =
                {
                    new DataTrigger(typeof(Button))
                        { Binding = new Binding("Add_basket"),Value="0",
                            Setters =
                            {
                                new Setter  () {Property=Button.TextProperty, Value="В КОРЗИНУ"},

                                new Setter () {Property=VisualElement.BackgroundColorProperty,
                                    Value=(Color)Application.Current.Resources["Button_Orange_back"] },

                                new Setter  () {Property=Button.TextColorProperty,
                                    Value=(Color)Application.Current.Resources["Button_Orange_text"] },
                            },
                        },

                    new DataTrigger(typeof(Button))
                        { Binding = new Binding("Add_basket"),Value="1",
                            Setters =
                            {
                                new Setter () {
                                    Property = VisualElement.BackgroundColorProperty,
                                    Value= (Color)Application.Current.Resources["Button_Orange_back_activ"] },

                                new Setter  () {Property=Button.TextColorProperty,
                                    Value=(Color)Application.Current.Resources["Button_Orange_text"] },

                                new Setter  () {Property=Button.TextProperty, Value="В КОРЗИНЕ"},

                                new Setter  (){ Property = VisualElement.IsEnabledProperty, Value=false},
                            },
                        },

                    new DataTrigger(typeof(Button))
                        { Binding = new Binding("Stock"),Value="0",
                            Setters =
                            {
                                new Setter  () {Property=Button.TextProperty, Value="Нет в наличии"},

                                new Setter () {Property=VisualElement.BackgroundColorProperty,
                                    Value=Color.LightGray},

                                new Setter  () {Property=VisualElement.IsEnabledProperty, Value=false },

                                new Setter  () {Property=Button.TextColorProperty,
                                    Value=(Color)Application.Current.Resources["Button_Orange_text"] },
                            },
                        },
                }
            };
            // Row 5 is used here, but rowDefinitions defines rows 0 to 4, so this row has no
            // explicit height.
            Grid.SetRow(but_add, 5);
            // add_korz reads this parameter as the variant to add, so it follows the card's
            // current variant.
            but_add.SetBinding(Button.CommandParameterProperty, new Binding("Variant_id"));
            but_add.Clicked += add_korz;

            // RowSpacing 0 keeps the rows flush, so the 1-unit Border row draws a thin separator
            // right under the title row.
            Grid gridLayout = new Grid()
            {
                HorizontalOptions=LayoutOptions.FillAndExpand,
                BackgroundColor=Color.White,
                RowSpacing=0,
                RowDefinitions=rowDefinitions,

                Children =
                {
                    productImage,
                    Title,
                    StackCach,
                    Border,
                    Description,
                    cash_bonus,
                    but_add,
                },
            };

            // The inner frame holds the white grid with no padding. IsClippedToBounds with
            // CornerRadius 7 rounds the corners of the image and content.
            Frame frame_content = new Frame
            {
                IsClippedToBounds=true,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                Padding=new Thickness(0),
                CornerRadius=7,
                Content = gridLayout
            };
            Grid.SetColumn(frame_content, 0);

            // The outer frame's 1-unit light-gray padding shows around the inner frame as a thin
            // gray outline, with no shadow.
            Frame frame_root = new Frame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(1),
                Padding = new Thickness(1),
                BackgroundColor = Color.LightGray,
                CornerRadius = 7,
                HasShadow = false,

                Content = frame_content
            };

            return frame_root;
        }
        #endregion

        /// <summary>
        /// Makes the picked variant the card's variant: its price, stock and weight show, and the
        /// card's buttons act on it. Returning on a null SelectedItem ignores the event raised when
        /// the items are cleared.
        /// </summary>
        void Select_picker(object sender, EventArgs args)
        {
            // The picker's BindingContext comes from the card it sits in, which is why it can be
            // cast to the card's Product_view_class.
            Picker picker = (Picker)sender;

            if(picker.SelectedItem==null) return;

            // SelectedItem comes from the Variants list bound as ItemsSource. Picking a variant
            // priced 300, for example, makes the card read "300 руб." after the refresh below.
            var variant = (Variants)picker.SelectedItem;
            var product = (Product_view_class)picker.BindingContext;
            // Writing the variant's Id makes the basket buttons act on the picked variant from now
            // on, because their parameters are bound to Variant_id.
            product.Variant_id = variant.Id;
            product.Price = variant.Price;
            product.Stock = variant.Stock;
            // Weight also feeds the picker's Title and Weight_lbl, so both follow the pick.
            product.Weight = variant.Weight;
            // The list shows its cards again, this one from the changed product.
            Categories_List2.ItemsSource = ((IEnumerable<Product_view_class>)Categories_List2.ItemsSource).ToList();
        }

    }
}
