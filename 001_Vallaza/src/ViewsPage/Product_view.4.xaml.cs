using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http;
using Refractored.XamForms.PullToRefresh;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Toast;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Forms;
using SQLite;
using Plugin.Connectivity;

namespace Vallaza.ViewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Product_view : ContentPage
    {
        /// <summary>
        /// The product key appended to the api/product/ request. Being static, it is shared by
        /// every instance of the page and set before navigating here.
        /// </summary>
        public static string View_product;
        /// <summary>
        /// When true, the add and plus buttons open the basket page instead of changing counts. The
        /// basket loops reset it to false.
        /// </summary>
        public static bool Add_basket= false;

        /// <summary>
        /// The selected variant's id, matched against each stored line's Variant_id when counts
        /// change.
        /// </summary>
        public static string Var_id;
        public static string Article;
        public static string Price;

        /// <summary>
        /// Copied from base_price.Text on add, and compared as "0_" + Base_id against stored
        /// Variant_ids.
        /// </summary>
        public static string Base_id;


        public Product_view()
        {
            InitializeComponent();

            // A template is already built here, and Selected_product builds or replaces it again,
            // so loads triggered from the constructor and from OnAppearing both render a card.
            LoadDataTemplate();

            Selected_product();
        }

        
        protected override async void OnAppearing()
        {
            // Every return to the page reloads it. With no product selected, the page closes
            // itself instead.
            if (View_product != null) Selected_product();
            else await Navigation.PopAsync();
        }

        async void Selected_product()
        {
            bool connected = CrossConnectivity.Current.IsConnected;
            bool connect_net_data = true;

            // Offline with a product selected, the template is added again without clearing
            // StackRoot, and the cached JSON is used instead of the network.
            if (!connected && View_product != null)
            {
                LoadDataTemplate();
                connect_net_data = false;
            }
            else if (connected)
            {
                // Online, the old card is cleared before a new template is built, so repeated
                // reloads do not stack duplicate frames.
                StackRoot.Children.Clear();
                LoadDataTemplate();
            }


            // When offline and View_product is null, connect_net_data stays true and the network
            // branch still runs.
            if (connect_net_data)
            {
                try
                {
                    using (var client = new HttpClient())
                    {

                        var response = await client.GetAsync(Connect_net.Url_java + "api/product/" + View_product);

                        if (response != null)
                        {
                            var contents = await response.Content.ReadAsStringAsync();
                            // Waits one second after the body arrives and before the UI is filled,
                            // so the loading indicator stays up for at least that long after the
                            // response.
                            await Task.Delay(1000);
                            // The service reports failures as plain text bodies rather than JSON.
                            // These known strings must be checked before JObject.Parse, which
                            // would throw on them.
                            if (contents == "Ошибка Сервера")
                            {
                                CrossToastPopUp.Current.ShowToastError("Ошибка Сервера");
                                return;
                            }
                            else if (contents != "Нет интернета" && contents != "")
                            {
                                JObject jObj = JObject.Parse(contents);

                                // Online, the server URL is put in front of the image path. The
                                // offline branch uses the stored path without a prefix.
                                Images.Source = @Connect_net.Url_java + jObj["product_imgs"];

                                Title.Text = (string)jObj["meta_title"];
                                Description.Text = (string)jObj["description"];

                                Weight.Text = (string)jObj["Variants"][0]["weight"];


                                // The card built in LoadDataTemplate binds to names such as
                                // Meta_title, Cash, Body, Enable_price and Add_basket, so those
                                // bindings resolve against this JObject's keys.
                                StackRoot.BindingContext = jObj;

                                // Variant 0 is the default selection. Var_id, Article and Price
                                // are static, and the basket handlers read them later.
                                By_prise.Text = (string)jObj["Variants"][0]["price"];
                                Var_id = (string)jObj["Variants"][0]["variant_id"];
                                Cash.Text = (string)jObj["Variants"][0]["price_min"];
                                Article = (string)jObj["Variants"][0]["codebase"];
                                Price = (string)jObj["Variants"][0]["price"];

                                // Base_id and base_price are cleared on every load, so a value
                                // left from an earlier product does not reach the next add.
                                Base_id = "";
                                base_price.Text = "";

                                // The base picker's choices come from the shared
                                // Header.Variants_bd collection, not from this product's JSON.
                                base_price.ItemsSource = (ObservableCollection<Variant_cl>)((App)App.Current).Header.Variants_bd;

                                // Visibility of the weight picker depends on whether a second
                                // variant has a weight. A null weight means there is only one
                                // choice, so the picker is hidden.
                                string ver_sel = (string)jObj["Variants"][1]["weight"];
                                if (ver_sel == null)
                                    examplePicker.IsVisible = false;
                                else
                                    examplePicker.IsVisible = true;

                                // The product view accepts touches only after a successful load or
                                // offline fill.
                                view_product.InputTransparent = false;
                            }
                            else
                                CrossToastPopUp.Current.ShowToastError("Нет интернета");

                            // Reached after parsing, after the no-internet body, and after the
                            // empty body. Only the server-error branch returns early and leaves
                            // the loader visible.
                            loading_product.IsVisible = false;
                            StackRoot.IsVisible = true;
                        }
                        else
                            CrossToastPopUp.Current.ShowToastError("Нет интернета");

                    }
                }
                catch (Exception e)
                {
                    // Any failure, including parsing or a missing variant index, hides the loader
                    // without revealing StackRoot, so the page stays blank apart from the toast.
                    loading_product.IsVisible = false;
                    CrossToastPopUp.Current.ShowToastError("Ошибка: " + e.Message);
                    return;
                }
            }
            else
            {
                // Offline, the page is filled from the copy cached in Header.Json_product, with no
                // request and no delay.
                JObject jObj = ((App)App.Current).Header.Json_product;

                Title.Text = (string)jObj["meta_title"];
                Description.Text = (string)jObj["description"];

                // The offline image path is used as stored. Online, Url_java is put in front of
                // it.
                Images.Source = jObj["product_imgs"].ToString();


                Weight.Text = (string)jObj["Variants"][0]["weight"];

                StackRoot.BindingContext = jObj;

                By_prise.Text = (string)jObj["Variants"][0]["price"];
                Var_id = (string)jObj["Variants"][0]["variant_id"];
                Cash.Text = (string)jObj["Variants"][0]["price_min"];
                Article = (string)jObj["Variants"][0]["codebase"];
                Price = (string)jObj["Variants"][0]["price"];

                // This is the same rule as online: the picker is shown only when a second variant
                // carries a weight.
                string ver_sel = (string)jObj["Variants"][1]["weight"];
                if (ver_sel == null)
                    examplePicker.IsVisible = false;
                else
                    examplePicker.IsVisible = true;

                Base_id = "";
                base_price.Text = "";
                base_price.ItemsSource = (ObservableCollection<Variant_cl>)((App)App.Current).Header.Variants_bd;

                view_product.InputTransparent = false;

                loading_product.IsVisible = false;
                StackRoot.IsVisible = true;             
            }
        }

        #region click events

        /// <summary>
        /// Adds the current variant to the basket kept in Preferences under "Basket", or raises the
        /// count of a line with the same Variant_id. With no stored basket, it writes a new basket
        /// holding one item.
        /// </summary>
        async void add_korz(object sender, EventArgs e)
        {
            if (View_product == null) return;

            if (Add_basket == true)
            {
                // Add_basket is set, so the tap opens the basket instead of adding again.
                await Navigation.PushAsync(new Header_menu("Basket"));
                return;
            }

            Base_id = base_price.Text;

            // The toast is shown before the basket is written, so it appears even if the save
            // below fails.
            CrossToastPopUp.Current.ShowToastSuccess("Добавлено в корзину");

            // An empty string means there is no basket yet, and the else branch creates one.
            if (Preferences.Get("Basket", "") != "")
            {
                JObject jObj = JObject.Parse(Preferences.Get("Basket", ""));
                ObservableCollection<Korz_cl> Korz_OEC = new ObservableCollection<Korz_cl>();

                foreach (JObject jkorz in (JArray)jObj["Items"])
                {
                    Korz_cl korz_cl = new Korz_cl();
                    korz_cl.Added_to_basket_prices = (bool)jkorz["Added_to_basket_prices"];
                    korz_cl.Added_to_basket_prices_txt = (string)jkorz["Added_to_basket_prices_txt"];
                    korz_cl.Added_to_basket = (bool)jkorz["Added_to_basket"];
                    korz_cl.Added_to_basket_text = (string)jkorz["Added_to_basket_text"];

                    korz_cl.Name = (string)jkorz["Name"];
                    korz_cl.Km = (string)jkorz["Km"];
                    korz_cl.Price = (string)jkorz["Price"];
                    korz_cl.Price_min = (string)jkorz["Price_min"];
                    korz_cl.Article = (string)jkorz["Article"];
                    korz_cl.Variant_id = (string)jkorz["Variant_id"];
                    korz_cl.Count = (string)jkorz["Count"];

                    korz_cl.Partner = (bool)jkorz["Partner"];
                    korz_cl.Selettct_partner = (bool)jkorz["Selettct_partner"];
                    korz_cl.Picture = (string)jkorz["Picture"];
                    korz_cl.Id = (string)jkorz["Id"];

                    korz_cl.Reserv = (bool)jkorz["Reserv"];
                    korz_cl.Reserv_text = (string)jkorz["Reserv_text"];

                    korz_cl.Forma_vypycka = (string)jkorz["Forma_vypycka"];

                    korz_cl.Base_id = (string)jkorz["Base_id"];
                    korz_cl.Base_price = (string)jkorz["Base_price"];

                    // A stored line has its basket flags reset when it matches the current
                    // variant, or when its Variant_id is "0_" followed by the Base_id just copied
                    // from base_price.Text. That resets the flags and clears Add_basket, so the
                    // button adds again instead of opening the basket.
                    if (Var_id == (string)jkorz["Variant_id"] || (string)jkorz["Variant_id"] == "0_" + Base_id)
                    {
                        korz_cl.Added_to_basket_prices = false;
                        korz_cl.Added_to_basket_prices_txt = "Обновить цены";

                        korz_cl.Added_to_basket = false;
                        korz_cl.Added_to_basket_text = "В КОРЗИНУ";
                        Product_view.Add_basket = false;
                    }


                    // Only the line whose Variant_id equals Var_id gains one. Other lines keep the
                    // Count copied above, and a Reserv line has it set again from its raw token
                    // text.
                    if (Var_id == (string)jkorz["Variant_id"])
                    {
                        // Count is read as a JSON integer and written back as a string. The value
                        // saved by this method is therefore a string, and the (long) cast on the
                        // next pass depends on the serializer writing Count as a number.
                        korz_cl.Count = ((int)(long)(jkorz["Count"]) + 1).ToString();
                    }
                    else if ((bool)jkorz["Reserv"])
                    {
                        korz_cl.Count = jkorz["Count"].ToString();
                    }

                    korz_cl.Stock = (string)jkorz["Stock"];
                    korz_cl.Stock_text = (string)jkorz["Stock_text"];

                    Korz_OEC.Add(korz_cl);
                }

                // The basket is rebuilt from Korz_OEC rather than edited in place. Any stored
                // field that Korz_cl does not copy above is dropped when the basket is saved.
                jObj = new JObject();
                jObj.Add("Items", JArray.Parse(JsonConvert.SerializeObject(Korz_OEC)));

                Preferences.Set("Basket", jObj.ToString());
            }
            else
            {
                ObservableCollection<Korz_cl> Korz_OEC = new ObservableCollection<Korz_cl>();
                // For the first item the source is the cached product JSON in Header.Json_product,
                // not the response parsed on this screen. That object needs to describe the same
                // product for the new line to match View_product.
                JObject jObj = (JObject)((App)App.Current).Header.Json_product;

                Korz_cl korz_cl = new Korz_cl();

                korz_cl.Added_to_basket_prices = false;
                korz_cl.Added_to_basket_prices_txt = "Обновить цены";

                korz_cl.Added_to_basket = false;
                korz_cl.Added_to_basket_text = "В КОРЗИНУ";

                korz_cl.Name = (string)jObj["meta_title"];
                korz_cl.Km = "";
                korz_cl.Price = (string)jObj["Variants"][0]["price"];
                korz_cl.Price_min = (string)jObj["Variants"][0]["price_min"];
                korz_cl.Article = (string)jObj["Variants"][0]["codebase"];
                korz_cl.Variant_id = (string)jObj["Variants"][0]["variant_id"];
                korz_cl.Count = "1";

                korz_cl.Forma_vypycka = (string)jObj["Variants"][0]["forma_vypycka"];

                korz_cl.Stock = (string)jObj["Variants"][0]["stock"];
                korz_cl.Stock_text = (string)jObj["Variants"][0]["stock_text"];

                korz_cl.Reserv = (bool)jObj["Variants"][0]["reserv"];
                korz_cl.Reserv_text = (string)jObj["Variants"][0]["reserv_text"];

                korz_cl.Partner = (bool)jObj["Variants"][0]["partner"];
                korz_cl.Selettct_partner = (bool)jObj["Variants"][0]["selettct_partner"];
                korz_cl.Picture = (string)jObj["product_imgs"];
                korz_cl.Id = (string)jObj["Variants"][0]["id"];

                // Base_id starts empty on a new line, so the "0_" + Base_id match in the merge
                // loop only applies to lines whose stored Base_id was filled elsewhere.
                korz_cl.Base_id = "";
                korz_cl.Base_price = (string)jObj["Variants"][0]["price_skl"];

                Korz_OEC.Add(korz_cl);

                jObj = new JObject();
                jObj.Add("Items", JArray.Parse(JsonConvert.SerializeObject(Korz_OEC)));

                Preferences.Set("Basket", jObj.ToString());

            }

            ((App)App.Current).Header.Title = ((App)App.Current).Header.Title;

            // Reloading after each change re-renders the card, so the button and count reflect the
            // basket that was just saved.
            Selected_product();
        }

        /// <summary>
        /// Lowers the count of the Var_id line by one and removes that line once the count would
        /// fall below 1. With no saved basket, nothing is written.
        /// </summary>
        async void Button_OnTapped_min(object sender, EventArgs args)
        {
            if (View_product == null) return;

            // The CommandParameter is read here, but matching uses the static Var_id.
            string var = (string)((Button)sender).CommandParameter;

            if (Preferences.Get("Basket", "") != "")
            {
                JObject jObj = JObject.Parse(Preferences.Get("Basket", ""));

                ObservableCollection<Korz_cl> Korz_OEC = new ObservableCollection<Korz_cl>();
                foreach (JObject jkorz in (JArray)jObj["Items"])
                {
                    Korz_cl korz_cl = new Korz_cl();
                    korz_cl.Added_to_basket_prices = (bool)jkorz["Added_to_basket_prices"];
                    korz_cl.Added_to_basket_prices_txt = (string)jkorz["Added_to_basket_prices_txt"];
                    korz_cl.Added_to_basket = (bool)jkorz["Added_to_basket"];
                    korz_cl.Added_to_basket_text = (string)jkorz["Added_to_basket_text"];

                    korz_cl.Name = (string)jkorz["Name"];
                    korz_cl.Km = (string)jkorz["Km"];
                    korz_cl.Price = (string)jkorz["Price"];
                    korz_cl.Price_min = (string)jkorz["Price_min"];
                    korz_cl.Article = (string)jkorz["Article"];
                    korz_cl.Variant_id = (string)jkorz["Variant_id"];
                    korz_cl.Count = (string)jkorz["Count"];

                    korz_cl.Partner = (bool)jkorz["Partner"];
                    korz_cl.Selettct_partner = (bool)jkorz["Selettct_partner"];
                    korz_cl.Picture = (string)jkorz["Picture"];
                    korz_cl.Id = (string)jkorz["Id"];

                    korz_cl.Reserv = (bool)jkorz["Reserv"];
                    korz_cl.Reserv_text = (string)jkorz["Reserv_text"];

                    korz_cl.Forma_vypycka = (string)jkorz["Forma_vypycka"];

                    korz_cl.Base_id = (string)jkorz["Base_id"];
                    korz_cl.Base_price = (string)jkorz["Base_price"];

                    if (Var_id == (string)jkorz["Variant_id"])
                    {
                        // A line at 1 that is decremented is skipped instead of being saved at 0.
                        // A count of 1 followed by minus removes that variant from the basket.
                        if ((int)(long)(jkorz["Count"]) - 1 < 1)
                            continue;
                        korz_cl.Count = ((int)(long)(jkorz["Count"]) - 1).ToString();

                    }
                    else if ((bool)jkorz["Reserv"])
                    {
                        korz_cl.Count = jkorz["Count"].ToString();
                    }

                    // In this loop the flags and Add_basket are reset for every line that is kept,
                    // not only the matching one. In add_korz the reset applies only to the
                    // matching line.
                    korz_cl.Added_to_basket_prices = false;
                    korz_cl.Added_to_basket_prices_txt = "Обновить цены";

                    korz_cl.Added_to_basket = false;
                    korz_cl.Added_to_basket_text = "В КОРЗИНУ";
                    Product_view.Add_basket = false;

                    korz_cl.Stock = (string)jkorz["Stock"];
                    korz_cl.Stock_text = (string)jkorz["Stock_text"];

                    Korz_OEC.Add(korz_cl);
                }

                jObj = new JObject();
                jObj.Add("Items", JArray.Parse(JsonConvert.SerializeObject(Korz_OEC)));

                Preferences.Set("Basket", jObj.ToString());
            }

            ((App)App.Current).Header.Title = ((App)App.Current).Header.Title;
            // The page is reloaded even when the basket is empty and nothing was changed.
            Selected_product();
        }

        /// <summary>
        /// Raises the count of the Var_id line by one. With no saved basket, no line is created.
        /// </summary>
        async void Button_OnTapped_plus(object sender, EventArgs args)
        {
            if (View_product == null) return;

            string var = (string)((Button)sender).CommandParameter;

            // Add_basket is checked before any basket change, so while it is set, plus opens the
            // basket.
            if (Add_basket == true)
            {
                await Navigation.PushAsync(new Header_menu("Basket"));
                return;
            }

            if (Preferences.Get("Basket", "") != "")
            {
                JObject jObj = JObject.Parse(Preferences.Get("Basket", ""));
                ObservableCollection<Korz_cl> Korz_OEC = new ObservableCollection<Korz_cl>();

                foreach (JObject jkorz in (JArray)jObj["Items"])
                {
                    Korz_cl korz_cl = new Korz_cl();
                    korz_cl.Added_to_basket_prices = (bool)jkorz["Added_to_basket_prices"];
                    korz_cl.Added_to_basket_prices_txt = (string)jkorz["Added_to_basket_prices_txt"];
                    korz_cl.Added_to_basket = (bool)jkorz["Added_to_basket"];
                    korz_cl.Added_to_basket_text = (string)jkorz["Added_to_basket_text"];

                    korz_cl.Name = (string)jkorz["Name"];
                    korz_cl.Km = (string)jkorz["Km"];
                    korz_cl.Price = (string)jkorz["Price"];
                    korz_cl.Price_min = (string)jkorz["Price_min"];
                    korz_cl.Article = (string)jkorz["Article"];
                    korz_cl.Variant_id = (string)jkorz["Variant_id"];
                    korz_cl.Count = (string)jkorz["Count"];

                    korz_cl.Partner = (bool)jkorz["Partner"];
                    korz_cl.Selettct_partner = (bool)jkorz["Selettct_partner"];
                    korz_cl.Picture = (string)jkorz["Picture"];
                    korz_cl.Id = (string)jkorz["Id"];

                    korz_cl.Reserv = (bool)jkorz["Reserv"];
                    korz_cl.Reserv_text = (string)jkorz["Reserv_text"];

                    korz_cl.Forma_vypycka = (string)jkorz["Forma_vypycka"];

                    korz_cl.Base_id = (string)jkorz["Base_id"];
                    korz_cl.Base_price = (string)jkorz["Base_price"];

                    if (Var_id == (string)jkorz["Variant_id"])
                    {
                        korz_cl.Count = ((int)(long)(jkorz["Count"]) + 1).ToString();
                    }
                    else if ((bool)jkorz["Reserv"])
                    {
                        korz_cl.Count = jkorz["Count"].ToString();
                    }

                    korz_cl.Added_to_basket_prices = false;
                    korz_cl.Added_to_basket_prices_txt = "Обновить цены";

                    korz_cl.Added_to_basket = false;
                    korz_cl.Added_to_basket_text = "В КОРЗИНУ";
                    Product_view.Add_basket = false;

                    korz_cl.Stock = (string)jkorz["Stock"];
                    korz_cl.Stock_text = (string)jkorz["Stock_text"];

                    Korz_OEC.Add(korz_cl);
                }

                jObj = new JObject();
                jObj.Add("Items", JArray.Parse(JsonConvert.SerializeObject(Korz_OEC)));

                Preferences.Set("Basket", jObj.ToString());
            }

            ((App)App.Current).Header.Title = ((App)App.Current).Header.Title;
            // The page is reloaded even when the basket was empty and plus changed nothing.
            Selected_product();
        }

        #endregion

        #region Wave

        /// <summary>
        /// Portrait fills and crops the image, and landscape fits it whole.
        /// </summary>
        void ImageWave_Finish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            if (IsPortrait)
                imageWave.Aspect = Aspect.AspectFill;
            else
                imageWave.Aspect = Aspect.AspectFit;
        }

        private void ImageWave_DownloadStarted(object sender, CachedImageEvents.DownloadStartedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the product card in code and appends it to StackRoot. The rows are image 250,
        /// title 45, border 1, description auto, and price 50.
        /// </summary>
        void LoadDataTemplate()
        {
            RowDefinitionCollection rowDefinitionsE = new RowDefinitionCollection()
            {
                new RowDefinition(){Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("250")},
                new RowDefinition(){Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("45")},
                new RowDefinition(){Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1")},
                new RowDefinition(){Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("auto")},
                new RowDefinition(){Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50")},
            };

            FFImageLoading.Forms.CachedImage ImageWave = new CachedImage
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
            // The binding pushes the value through the Url_product resource as a format string, so
            // that resource must hold a {0} placeholder.
            ImageWave.SetBinding(CachedImage.SourceProperty, new Binding("Images") { StringFormat = (string)Application.Current.Resources["Url_product"] });
            ImageWave.Finish += ImageWave_Finish;
            ImageWave.DownloadStarted += ImageWave_DownloadStarted;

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
                        // The bonus icon is hidden when Cash formats to an empty string.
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
                        // The minus and plus buttons start hidden and are also hidden when
                        // Enable_price is False.
                        Binding = new Binding("Enable_price"), Value="False",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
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
                        // The weight label and the variant picker take turns. The label shows when
                        // Enable_price is not True, and the picker shows unless it is False.
                        Binding = new Binding("Enable_price"),Value="True",
                        Setters =
                        {
                            new Setter  (){ Property = VisualElement.IsVisibleProperty, Value=false },
                        }
                    },
                },
            };
            Weight_lbl.SetBinding(Label.TextProperty, new Binding("Weight"));

            Picker ccc = new Picker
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
            ccc.SelectedIndexChanged += Select_picker;
            ccc.SetBinding(Picker.TitleProperty, new Binding("Weight"));
            ccc.SetBinding(Picker.ItemsSourceProperty, new Binding("Variants"));

            StackLayout cash_bonus = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    Price_lbl,
                    count_buttons,
                    Weight_lbl,
                    ccc,
                }
            };
            Grid.SetRow(cash_bonus, 4);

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
            // Row 5 is used here, but rowDefinitionsE defines rows 0 to 4, so this row has no
            // explicit height.
            Grid.SetRow(but_add, 5);
            but_add.SetBinding(Button.CommandParameterProperty, new Binding("Variant_id"));
            but_add.Clicked += add_korz;

            Grid gridLayout = new Grid()
            {
                HorizontalOptions=LayoutOptions.FillAndExpand,
                BackgroundColor=Color.White,
                RowSpacing=0,
                RowDefinitions=rowDefinitionsE,

                Children =
                {
                    ImageWave,
                    Title,
                    StackCach,
                    Border,
                    Description,
                    cash_bonus,
                    but_add,
                },
            };

            Frame frame_content = new Frame
            {
                IsClippedToBounds=true,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                Padding=new Thickness(0),
                CornerRadius=7,
                Content = gridLayout
            };
            Grid.SetColumn(frame_content, 0);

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

            StackRoot.Children.Add(frame_root);
        }
        #endregion

        /// <summary>
        /// Switches the current variant to the picker choice, then reloads the page. Returning on a
        /// null SelectedItem ignores the event raised when the items are cleared.
        /// </summary>
        async void Select_picker(object sender, EventArgs args)
        {
            Picker picker = (Picker)sender;

            if(picker.SelectedItem==null) return;

            Var_id = ((Variant_cl)picker.SelectedItem).Variant_id;
            Article = ((Variant_cl)picker.SelectedItem).Article;
            Price = ((Variant_cl)picker.SelectedItem).Price;
            Weight.Text = ((Variant_cl)picker.SelectedItem).Weight;
            By_prise.Text = ((Variant_cl)picker.SelectedItem).Price_min;

            // The reload sets Var_id, Article and Price back to variant 0 from the JSON, so the
            // picked values last only until that reload finishes.
            Selected_product();
        }

    }
}
