/*
 * Builds the card shown for each order in the orders list as a DataTemplate whose views bind to
 * the item's Date_add, Order_id, Count_product, Sum_payment, Status and Status_payment properties.
 * Tapping the order number or pressing the view button goes to the page's Click_orders and
 * Click_orders_buttom handlers, and the pay button goes to next_step_payment. Colours and
 * visibility follow the bound statuses through DataTriggers made by Status_trigger, so the card
 * updates without extra code. Caption_label and Value_label supply the repeated label styles.
 */
using System;
using Xamarin.Forms;

namespace Vallaza.ViewsPage
{
    public partial class Orders_list : ContentPage
    {

        //шаблон карточки заказа
        DataTemplate Order_template()
        {
            // The lambda runs each time the list creates a cell, so every card gets its own views
            // and tap recognizer, and its bindings resolve against the item the list sets as
            // BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };
                // Grow 1 lets the card take free space, but only when its parent is a FlexLayout.
                FlexLayout.SetGrow(grid, 1f);
                // One star column and one row, so the outer frame fills the grid at the default
                // cell 0,0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition());

                var card = new StackLayout();

                //номер и дата
                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                header.Children.Add(new Label
                {
                    FontFamily = "Lobster",
                    Text = "Заказ №:",
                    MinimumWidthRequest = 90,
                    Margin = new Thickness(5, 5, 0, 0),
                    TextColor = Color.Black,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                });
                // Date is bound with no format string, so it shows the bound value's default text
                // form.
                var date = new Label
                {
                    FontFamily = "Lobster",
                    Margin = new Thickness(0, 5, 5, 0),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                date.SetBinding(Label.TextProperty, "Date_add");
                header.Children.Add(date);
                card.Children.Add(header);

                //номер заказа и кнопка просмотра
                var number_row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 0, 10, 0)
                };
                // The 0.7 opacity of this box also applies to its children, the number label and
                // the view button.
                var number_box = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.7,
                    Padding = new Thickness(5),
                    Orientation = StackOrientation.Horizontal
                };
                var number = new Label
                {
                    FontFamily = "Lobster",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    TextColor = Color.Green,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                // Binding the number to Order_id also makes the tapped label's BindingContext the
                // way a handler can tell which order was tapped.
                number.SetBinding(Label.TextProperty, "Order_id");
                var tap = new TapGestureRecognizer();
                tap.Tapped += Click_orders;
                number.GestureRecognizers.Add(tap);
                number_box.Children.Add(number);
                var view_button = new Button
                {
                    FontFamily = "Lobster",
                    Text = "Просмотреть",
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
                    HeightRequest = 30,
                    Padding = new Thickness(10, 0, 10, 0),
                    CornerRadius = 15
                };
                // CommandParameter carries the Order_id even though no Command is set, so the
                // Clicked handler can read which order was chosen from the sender button.
                view_button.SetBinding(Button.CommandParameterProperty, "Order_id");
                // Dynamic resources pull the colours from the resource key at runtime, so
                // replacing the resource recolours every card.
                view_button.SetDynamicResource(VisualElement.BackgroundColorProperty, "Button_Orange_back");
                view_button.Clicked += Click_orders_buttom;
                view_button.SetDynamicResource(Button.TextColorProperty, "Button_Orange_text");
                number_box.Children.Add(view_button);
                number_row.Children.Add(number_box);
                card.Children.Add(number_row);

                // Thin light-grey line separating the header from the totals.
                card.Children.Add(new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HeightRequest = 1,
                    Color = Color.LightGray
                });

                //количество и сумма
                var sum_row = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.7,
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                // Captions sit at the start and values at EndAndExpand, so values are pushed to
                // the right edge; pairs match by order, first caption with count and second with
                // sum.
                var captions = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Start
                };
                captions.Children.Add(Caption_label("Количество товаров:"));
                captions.Children.Add(Caption_label("На сумму:"));
                sum_row.Children.Add(captions);
                var values = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Minimum widths of 40 and 80 keep short values from shrinking the value column.
                var count = Value_label(40);
                // Example: Count_product 3 shows as "3шт.".
                count.SetBinding(Label.TextProperty, new Binding("Count_product", stringFormat: "{0}шт."));
                values.Children.Add(count);
                var sum = Value_label(80);
                // Example: Sum_payment 1500 shows as "1500руб.".
                sum.SetBinding(Label.TextProperty, new Binding("Sum_payment", stringFormat: "{0}руб."));
                values.Children.Add(sum);
                sum_row.Children.Add(values);
                card.Children.Add(sum_row);

                //статус заказа
                var status_row = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.7,
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                var status_box = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                status_box.Children.Add(Caption_label("Статус:"));
                var status = new Label
                {
                    FontFamily = "Lobster",
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = 3,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label))
                };
                status.SetBinding(Label.TextProperty, "Status");
                // Each trigger sets the text colour while Status equals its value; when none
                // match, the label keeps the black set above.
                status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Принят", Label.TextColorProperty, Color.Orange));
                status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Новый", Label.TextColorProperty, Color.Orange));
                status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Выполнен", Label.TextColorProperty, Color.DarkGreen));
                status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Отменен", Label.TextColorProperty, Color.Red));
                status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Удален", Label.TextColorProperty, Color.Red));
                status_box.Children.Add(status);
                status_row.Children.Add(status_box);
                card.Children.Add(status_row);

                //оплата
                var payment_row = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Opacity = 0.7,
                    Padding = new Thickness(10, 0, 10, 0),
                    Orientation = StackOrientation.Horizontal
                };
                // The whole payment row is hidden while the order's Status is "Удален".
                payment_row.Triggers.Add(Status_trigger(typeof(StackLayout), "Status", "Удален", VisualElement.IsVisibleProperty, false));
                var payment_box = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                payment_box.Children.Add(Caption_label("Оплата:"));
                // Hidden by default; it appears only through the trigger below while
                // Status_payment is "Ждет оплаты".
                var pay_button = new Button
                {
                    Padding = new Thickness(5, 0),
                    HeightRequest = 30,
                    Text = "Оплатить Онлайн",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    IsVisible = false,
                    CornerRadius = 15
                };
                // The pay handler receives this button as sender, whose CommandParameter holds the
                // order id bound just below.
                pay_button.Clicked += next_step_payment;
                pay_button.SetBinding(Button.CommandParameterProperty, "Order_id");
                pay_button.SetDynamicResource(VisualElement.BackgroundColorProperty, "Button_Orange_back");
                pay_button.SetDynamicResource(Button.TextColorProperty, "Button_Orange_text");
                // This trigger and the one on payment_status below watch the same value, so the
                // button and the status text trade places while an order awaits payment.
                pay_button.Triggers.Add(Status_trigger(typeof(Button), "Status_payment", "Ждет оплаты", VisualElement.IsVisibleProperty, true));
                pay_button.Triggers.Add(Status_trigger(typeof(Button), "Status", "Удален", VisualElement.IsVisibleProperty, false));
                payment_box.Children.Add(pay_button);
                var payment_status = new Label
                {
                    FontFamily = "Lobster",
                    IsVisible = true,
                    FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                    TextColor = Color.DarkGreen,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Opacity = 3
                };
                // Visible by default, so any payment status other than "Ждет оплаты" is shown as
                // dark green text.
                payment_status.SetBinding(Label.TextProperty, "Status_payment");
                payment_status.Triggers.Add(Status_trigger(typeof(Label), "Status_payment", "Ждет оплаты", VisualElement.IsVisibleProperty, false));
                payment_status.Triggers.Add(Status_trigger(typeof(Label), "Status", "Удален", VisualElement.IsVisibleProperty, true));
                payment_box.Children.Add(payment_status);
                payment_row.Children.Add(payment_box);
                card.Children.Add(payment_row);

                // The inner frame clips the card to rounded corners and pads its sides and bottom.
                var inner_frame = new Frame
                {
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0, 10, 10),
                    CornerRadius = 5,
                    BackgroundColor = Color.White,
                    Content = card
                };
                Grid.SetColumn(inner_frame, 0);
                // The outer margin of 5 separates adjacent cards in the list.
                var outer_frame = new Frame
                {
                    IsClippedToBounds = true,
                    Margin = new Thickness(5),
                    CornerRadius = 5,
                    Padding = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.White,
                    Content = inner_frame
                };
                // Only the outer frame is added to the grid, wrapping inner frame and card.
                grid.Children.Add(outer_frame);
                return grid;
            });
        }

        /// <summary>
        /// Each call returns a new label, since one view can belong to only one parent; used for
        /// the left-hand captions.
        /// </summary>
        static Label Caption_label(string text)
        {
            return new Label
            {
                FontFamily = "Lobster",
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 3,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        /// <summary>
        /// Right-aligned small label with a minimum width; callers add the text binding themselves.
        /// </summary>
        static Label Value_label(double minimumWidth)
        {
            return new Label
            {
                FontFamily = "Lobster",
                MinimumWidthRequest = minimumWidth,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 3,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        /// <summary>
        /// Makes a trigger that, while the value at path equals value, sets property to setterValue
        /// and restores the base value once it no longer matches; target must fit the element the
        /// trigger is added to, hence typeof(Label), typeof(Button) or typeof(StackLayout) at the
        /// call sites.
        /// </summary>
        static DataTrigger Status_trigger(Type target, string path, string value, BindableProperty property, object setterValue)
        {
            // The binding path resolves against the element's BindingContext, the same order item
            // the other bindings use.
            var trigger = new DataTrigger(target) { Binding = new Binding(path), Value = value };
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }
    }
}
