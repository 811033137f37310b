// Stand-in for the shop's HTTP API (server side of the app): the shop's data. The catalogue and
// the users come from the JSON data file; users, orders, payments and call-back requests that the
// app creates are kept here, in memory, for the server's run.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Vallaza.ShopServer
{
    public class Shop
    {
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<ProductCategory> ProductCategories { get; set; } = new List<ProductCategory>();
        public List<DeliveryType> Deliveries { get; set; } = new List<DeliveryType>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public List<Page> Pages { get; set; } = new List<Page>();
        public List<Promotion> Promotions { get; set; } = new List<Promotion>();
        public List<Banner> Banners { get; set; } = new List<Banner>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<Payment> Payments { get; set; } = new List<Payment>();
        public List<CallRequest> CallRequests { get; set; } = new List<CallRequest>();

        /// <summary>Snake-case names, as the app's classes expect them and as the data file holds them.</summary>
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false,
        };

        public static Shop Load(string path)
        {
            return JsonSerializer.Deserialize<Shop>(File.ReadAllText(path), Json);
        }

        /// <summary>Digits only: "+7(999)123-45-67" and "7(999)123-45-67" both give "79991234567".</summary>
        public static string Digits(string phone)
        {
            var digits = new System.Text.StringBuilder();
            foreach (var c in phone ?? "")
            {
                if (char.IsDigit(c))
                    digits.Append(c);
            }
            return digits.ToString();
        }

        /// <summary>Reads a decimal the way the app writes it: "350.00", "350" or "1050,5".</summary>
        public static decimal Number(string text)
        {
            decimal value;
            decimal.TryParse((text ?? "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public static string Text(decimal value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }

    public class Category
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        /// <summary>Null for a leaf category.</summary>
        public List<Category> Children { get; set; }
    }

    public class Product
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string Annotation { get; set; }
        public string Position { get; set; }
        public string CreatedNew { get; set; }
        public string VarWidth { get; set; }
        public string ProductDay { get; set; }
        public string Visible { get; set; }
        public string Featured { get; set; }
        public string MetaTitle { get; set; }
        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public string KonstructMax { get; set; }
        /// <summary>Bonus percent as an integer string, e.g. "5".</summary>
        public string Cash { get; set; }
        public string Body { get; set; }
        public List<ProductImage> Images { get; set; } = new List<ProductImage>();
        public List<Variant> Variants { get; set; } = new List<Variant>();
    }

    public class ProductImage
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Filename { get; set; }
        public int Position { get; set; }
    }

    public class Variant
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int Stock { get; set; }
        /// <summary>Decimal string, e.g. "350.00".</summary>
        public string Price { get; set; }
        public string ComparePrice { get; set; }
        public string Sku { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public string Weight { get; set; }
    }

    public class ProductCategory
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public int Position { get; set; }
    }

    public class DeliveryType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>Delivery is free when the items' sum reaches this; 0 means never free.</summary>
        public decimal FreeFrom { get; set; }
        public decimal Price { get; set; }
        public int Enabled { get; set; }
        public int Position { get; set; }
        public int SeparatePayment { get; set; }
        public int Sale { get; set; }

        [JsonPropertyName("NamePrice")]
        public string NamePrice => Name + "(" + Shop.Text(Price) + " руб.)";
    }

    public class PaymentType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Module { get; set; }
        public int Position { get; set; }
        public int Enabled { get; set; }
    }

    public class Page
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
        public string MetaKeywords { get; set; }
        public string Body { get; set; }
        public int MenuId { get; set; }
        public int Position { get; set; }
        public int Visible { get; set; }
        public string Header { get; set; }
    }

    public class Promotion
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Annotation { get; set; }
        public string Visible { get; set; }
        public string Image { get; set; }
        public string Position { get; set; }
        public string Module { get; set; }
        public string Url { get; set; }
    }

    public class Banner
    {
        public int Id { get; set; }
        public string Filename { get; set; }
        public int Position { get; set; }
        public string Url { get; set; }
        public string Text { get; set; }
        public string Header { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public int Enabled { get; set; }
        /// <summary>Digits only, e.g. "79991234567".</summary>
        public string Phone { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Adres { get; set; }
        /// <summary>Bonus points.</summary>
        public int Cash { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string Street { get; set; }
        public string Comments { get; set; }
        /// <summary>The items' sum as posted, delivery excluded.</summary>
        public decimal Sum { get; set; }
        public int Col { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
        public int PaymentType { get; set; }
        public int DeliveryType { get; set; }
        /// <summary>Bonus points to accrue.</summary>
        public int Cash { get; set; }
        /// <summary>Bonus points spent.</summary>
        public int CouponDiscount { get; set; }
        public string Status { get; set; }
        public bool Paid { get; set; }
        public string DateAdd { get; set; }
    }

    /// <summary>One basket line of the posted `item` array (Id_product, Variants, Count, Price).</summary>
    public class OrderItem
    {
        public int IdProduct { get; set; }
        public int Variants { get; set; }
        public int Count { get; set; }
        public decimal Price { get; set; }
    }

    public class Payment
    {
        public string Id { get; set; }
        public int OrderId { get; set; }
        /// <summary>pending, succeeded or canceled.</summary>
        public string Status { get; set; }
        public string StatusText { get; set; }
        public string ReturnUrl { get; set; }
        public string ConfirmationUrl { get; set; }
    }

    public class CallRequest
    {
        public int Id { get; set; }
        public string Contact { get; set; }
        public string DateAdd { get; set; }
    }
}
