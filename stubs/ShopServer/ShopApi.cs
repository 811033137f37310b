// Stand-in for the shop's HTTP API (server side of the app): the endpoints under /application_v2/
// and /application/, and the payment confirmation and return pages. Every reply is computed from
// the shop's data and the posted fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Vallaza.ShopServer
{
    public class Reply
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/json; charset=utf-8";
        public string Body { get; set; }
        public string Location { get; set; }
    }

    public class ShopApi
    {
        /// <summary>The body that tells the app "no data".</summary>
        public const string NoData = "wetewtghdrtj6usrugjr65346u65uijr";

        private const string Paid = "Оплачен";
        private const string Waiting = "Ждет оплаты";
        private readonly Shop shop;

        public ShopApi(Shop shop)
        {
            this.shop = shop;
        }

        public Reply Handle(string method, string path, Dictionary<string, string> fields, string origin)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
            var folder = path.Substring(0, path.LastIndexOf('/') + 1);
            if (folder != "/application_v2/" && folder != "/application/")
                return NotFound(path);
            lock (shop)
            {
                switch (name)
                {
                    case "categories.php": return Rows(shop.Categories);
                    case "pages.php": return Pages(fields);
                    case "product.php": return Products(fields);
                    case "payment.php": return Rows(shop.PaymentTypes);
                    case "delivery.php": return Rows(shop.Deliveries);
                    case "user.php": return Users(fields);
                    case "add_orders.php": return AddOrder(fields);
                    case "main.php": return Main(fields);
                    case "order.php": return CheckOrder(fields);
                    case "payment_orders.php": return CreatePayment(fields, origin);
                    case "payment_check.php": return CheckPayment(fields);
                    case "payment_confirm.php": return ConfirmPayment(fields, method == "POST");
                    case "payment_return.php": return PaymentReturn(fields);
                    case "add_called.php": return AddCalled(fields);
                    default: return NotFound(path);
                }
            }
        }

        private Reply Pages(Dictionary<string, string> fields)
        {
            switch (Field(fields, "object"))
            {
                case "stock": return Rows(shop.Promotions);
                case "banera": return Rows(shop.Banners);
                case "pages":
                    var id = Field(fields, "id");
                    return Rows(id == "" ? shop.Pages : shop.Pages.Where(p => p.Id.ToString() == id).ToList());
                default: return Plain(NoData);
            }
        }

        private Reply Products(Dictionary<string, string> fields)
        {
            if (Field(fields, "endatas") == "1")
                return Rows(shop.Products);
            // Links to a child category, or to a top-level category that has no children.
            var children = shop.Categories.Where(c => c.Children != null).SelectMany(c => c.Children).Select(c => c.Id);
            var leaves = shop.Categories.Where(c => c.Children == null || c.Children.Count == 0).Select(c => c.Id);
            var targets = new HashSet<int>(children.Concat(leaves));
            var links = shop.ProductCategories
                .Where(l => targets.Contains(l.CategoryId) && shop.Products.Any(p => p.Id == l.ProductId))
                .ToList();
            return Rows(links);
        }

        private Reply Users(Dictionary<string, string> fields)
        {
            switch (Field(fields, "object"))
            {
                case "login_user":
                {
                    var user = FindUser(Field(fields, "phone"), Field(fields, "password"));
                    if (user == null || user.Id <= 1 || user.Enabled != 1)
                        return AuthError("Неверный логин или пароль");
                    return Auth(user, "Авторизация прошла успешно");
                }
                case "register_user":
                {
                    var phone = Shop.Digits(Field(fields, "phone"));
                    var email = Field(fields, "email").Trim();
                    if (phone == "" || Field(fields, "password") == "")
                        return AuthError("Не указан телефон или пароль");
                    if (shop.Users.Any(u => u.Phone == phone || (email != "" && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))))
                        return AuthError("Пользователь с таким телефоном или email уже зарегестрирован");
                    var user = new User
                    {
                        Id = Math.Max(1, shop.Users.Select(u => u.Id).DefaultIfEmpty(0).Max()) + 1,
                        Enabled = 1,
                        Phone = phone,
                        Password = Field(fields, "password"),
                        Name = Field(fields, "name"),
                        Email = email,
                        Adres = "",
                        Cash = 0,
                    };
                    shop.Users.Add(user);
                    return Auth(user, "Регистрация прошла успешно");
                }
                case "update_user":
                {
                    var user = shop.Users.FirstOrDefault(u => u.Id.ToString() == Field(fields, "user") && u.Enabled == 1);
                    if (user == null)
                        return AuthError("Пользователь не найден");
                    user.Adres = Field(fields, "adres");
                    return Auth(user, "Данные изменены");
                }
                case "remind_user":
                {
                    var email = Field(fields, "email").Trim();
                    var user = shop.Users.FirstOrDefault(u => email != "" && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                    if (user == null)
                        return AuthError("Пользователь с таким email не найден");
                    return Auth(user, "На Ваш email отправлен новый пароль");
                }
                case "delite_user":
                {
                    var user = FindUser(Field(fields, "login"), Field(fields, "pass"));
                    if (user == null)
                        return AuthError("Ошибка удаления: неверный логин или пароль");
                    shop.Users.Remove(user);
                    return Auth(user, "Удаление прошло успешно");
                }
                default:
                    return AuthError("Неизвестный запрос");
            }
        }

        private User FindUser(string phone, string password)
        {
            var digits = Shop.Digits(phone);
            return shop.Users.FirstOrDefault(u => digits != "" && u.Phone == digits && u.Password == password);
        }

        private Reply Auth(User user, string sucess)
        {
            return Json(new
            {
                user.Id,
                user.Enabled,
                User = user.Id,
                user.Name,
                user.Email,
                user.Adres,
                user.Cash,
                Sucess = sucess,
                Error = (string)null,
            });
        }

        private Reply AuthError(string error)
        {
            return Json(new
            {
                Id = 0,
                Enabled = 0,
                User = 0,
                Name = (string)null,
                Email = (string)null,
                Adres = (string)null,
                Cash = 0,
                Sucess = error,
                Error = error,
            });
        }

        private Reply AddOrder(Dictionary<string, string> fields)
        {
            var items = Items(Field(fields, "item")).Where(i => i.Count > 0).ToList();
            var contact = Field(fields, "contact").Trim();
            // No items, no contact, or an item the shop does not sell: the order is refused.
            var sold = shop.Products.SelectMany(p => p.Variants).Select(v => v.Id).ToList();
            if (items.Count == 0 || contact == "" || items.Any(i => !sold.Contains(i.Variants)))
                return Plain("Not orders");
            int col;
            if (!int.TryParse(Field(fields, "col"), out col))
                col = items.Sum(i => i.Count);
            var order = new Order
            {
                Id = Math.Max(1000, shop.Orders.Select(o => o.Id).DefaultIfEmpty(0).Max()) + 1,
                UserId = Int(Field(fields, "user_id")),
                Name = Field(fields, "name"),
                Contact = contact,
                Street = Field(fields, "street"),
                Comments = Field(fields, "coments"),
                Sum = Shop.Number(Field(fields, "sum")),
                Col = col,
                Items = items,
                PaymentType = Int(Field(fields, "payment_type")),
                DeliveryType = Int(Field(fields, "delivery_type")),
                Cash = Int(Field(fields, "cash")),
                CouponDiscount = Int(Field(fields, "coupon_discount")),
                Status = "Новый",
                Paid = false,
                DateAdd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            shop.Orders.Add(order);
            // Points spent on the order leave the user's account.
            var user = shop.Users.FirstOrDefault(u => u.Id == order.UserId);
            if (user != null && order.CouponDiscount > 0)
                user.Cash = Math.Max(0, user.Cash - order.CouponDiscount);
            return Plain(order.Id.ToString());
        }

        private Reply Main(Dictionary<string, string> fields)
        {
            switch (Field(fields, "object"))
            {
                case "chek_delivery":
                {
                    var delivery = shop.Deliveries.FirstOrDefault(d => d.Id.ToString() == Field(fields, "type_delivery"));
                    if (delivery == null)
                        return Json(new { Succes = "0", DeliveryPrice = (string)null, Error = "Неизвестный способ доставки" });
                    var sum = Items(Field(fields, "item")).Sum(i => PriceOf(i) * i.Count);
                    var price = delivery.FreeFrom > 0 && sum >= delivery.FreeFrom ? 0 : delivery.Price;
                    return Json(new { Succes = "1", DeliveryPrice = Shop.Text(price), Error = (string)null });
                }
                case "stock_variant":
                {
                    var id = Int(Field(fields, "id"));
                    var variant = shop.Products.SelectMany(p => p.Variants).FirstOrDefault(v => v.Id == id);
                    // A variant the shop does not have is none in stock.
                    return Json(variant ?? new Variant { Id = id, Stock = 0 });
                }
                default:
                    return Json(new { Succes = "0", DeliveryPrice = (string)null, Error = "Неизвестный запрос" });
            }
        }

        /// <summary>The catalogue's price of the line's variant, or the posted price for a variant it lacks.</summary>
        private decimal PriceOf(OrderItem item)
        {
            var variant = shop.Products.SelectMany(p => p.Variants).FirstOrDefault(v => v.Id == item.Variants);
            return variant != null ? Shop.Number(variant.Price) : item.Price;
        }

        private Reply CheckOrder(Dictionary<string, string> fields)
        {
            var order = shop.Orders.FirstOrDefault(o => o.Id.ToString() == Field(fields, "order_id"));
            if (order == null)
                return Plain(NoData);
            return Json(new[] { new { order.Id, Paid = order.Paid ? "1" : "0", StatusName = order.Status } });
        }

        private Reply CreatePayment(Dictionary<string, string> fields, string origin)
        {
            var order = shop.Orders.FirstOrDefault(o => o.Id.ToString() == Field(fields, "order_id"));
            if (order == null)
                return PaymentError("Заказ не найден");
            if (order.Paid)
                return PaymentError("Заказ уже оплачен");
            var id = "pay_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var payment = new Payment
            {
                Id = id,
                OrderId = order.Id,
                Status = "pending",
                StatusText = Waiting,
                ReturnUrl = origin + "/application_v2/payment_return.php?order_id=" + order.Id,
                ConfirmationUrl = origin + "/application_v2/payment_confirm.php?pay_id=" + id,
            };
            shop.Payments.Add(payment);
            return PaymentReply(payment);
        }

        private Reply CheckPayment(Dictionary<string, string> fields)
        {
            var payment = shop.Payments.FirstOrDefault(p => p.Id == Field(fields, "pay_id") && p.OrderId.ToString() == Field(fields, "order_id"));
            if (payment == null)
                return PaymentError("Платеж не найден");
            return PaymentReply(payment);
        }

        /// <summary>
        /// The payer's page: shown (GET) it is a form that posts back to its own address and changes
        /// nothing; its post, the payer's "pay", marks the payment and its order paid, then goes back
        /// to the app.
        /// </summary>
        private Reply ConfirmPayment(Dictionary<string, string> fields, bool pay)
        {
            var payment = shop.Payments.FirstOrDefault(p => p.Id == Field(fields, "pay_id"));
            if (payment == null || payment.Status == "canceled")
                return Html(404, "Платеж не найден");
            if (!pay)
                return Html(200, "Заказ №" + payment.OrderId + ": " + Waiting,
                    "<form method=\"post\" action=\"" + WebUtility.HtmlEncode(payment.ConfirmationUrl) + "\"><button name=\"pay\" value=\"1\">Оплатить</button></form>");
            payment.Status = "succeeded";
            payment.StatusText = Paid;
            foreach (var other in shop.Payments.Where(p => p.OrderId == payment.OrderId && p.Status == "pending"))
            {
                other.Status = "canceled";
                other.StatusText = "Отменен";
            }
            var order = shop.Orders.FirstOrDefault(o => o.Id == payment.OrderId);
            if (order != null)
                order.Paid = true;
            return new Reply { Status = 302, Location = payment.ReturnUrl, ContentType = "text/plain; charset=utf-8", Body = "" };
        }

        private Reply PaymentReturn(Dictionary<string, string> fields)
        {
            var order = shop.Orders.FirstOrDefault(o => o.Id.ToString() == Field(fields, "order_id"));
            if (order == null)
                return Html(404, "Заказ не найден");
            return Html(200, "Заказ №" + order.Id + ": " + (order.Paid ? Paid : Waiting));
        }

        private Reply AddCalled(Dictionary<string, string> fields)
        {
            var contact = Field(fields, "contact").Trim();
            if (contact == "")
                return Plain("Not called");
            var call = new CallRequest
            {
                Id = shop.CallRequests.Count + 1,
                Contact = contact,
                DateAdd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            shop.CallRequests.Add(call);
            return Plain(call.Id.ToString());
        }

        private static List<OrderItem> Items(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<List<OrderItem>>(json, Shop.Json) ?? new List<OrderItem>();
            }
            catch (Exception)
            {
                return new List<OrderItem>();
            }
        }

        private static Reply PaymentReply(Payment payment)
        {
            return Json(new
            {
                payment.Id,
                payment.Status,
                payment.StatusText,
                payment.ReturnUrl,
                payment.ConfirmationUrl,
                Error = (string)null,
            });
        }

        private static Reply PaymentError(string error)
        {
            return Json(new
            {
                Id = (string)null,
                Status = (string)null,
                StatusText = (string)null,
                ReturnUrl = (string)null,
                ConfirmationUrl = (string)null,
                Error = error,
            });
        }

        /// <summary>A JSON array, or "no data" when there is nothing to send.</summary>
        private static Reply Rows<T>(List<T> items)
        {
            return items.Count == 0 ? Plain(NoData) : Json(items);
        }

        private static Reply Json(object value)
        {
            return new Reply { Body = JsonSerializer.Serialize(value, Shop.Json) };
        }

        private static Reply Plain(string text)
        {
            return new Reply { ContentType = "text/plain; charset=utf-8", Body = text };
        }

        private static Reply Html(int status, string text, string form = "")
        {
            return new Reply
            {
                Status = status,
                ContentType = "text/html; charset=utf-8",
                Body = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Оплата</title></head><body><p>" + WebUtility.HtmlEncode(text) + "</p>" + form + "</body></html>",
            };
        }

        private static Reply NotFound(string path)
        {
            return new Reply { Status = 404, ContentType = "text/plain; charset=utf-8", Body = "Not found: " + path };
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) && value != null ? value : "";
        }

        private static int Int(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }
    }
}
