/*
 * Data shapes for products, their variants, an account, payment and delivery-cost replies, and
 * per-platform app version values. Product, Account and Variants carry SQLite-net Table attributes
 * and map to named local tables; the other classes have none. A variant row points back to its
 * product through Variants.Product_id. Many values that look numeric, such as prices and
 * positions, are held as strings and must be parsed before arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SQLite;

namespace Vallaza
{
    [Table("product")]
    public class Product
    {       
        [DataMember]
        public int Id { get; set; } 

        [DataMember]
        public string Url { get; set; } 

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Annotation { get; set; }

        /// <summary>
        /// Position is a string, so sorting it in SQL is textual: for example, "10" sorts before
        /// "9".
        /// </summary>
        [DataMember]
        public string Position { get; set; } 

        [DataMember]
        public string Created_new { get; set; } 

        [DataMember]
        public string Var_width { get; set; }

        [DataMember]
        public string Product_day { get; set; }

        [DataMember]
        public string Visible { get; set; }

        [DataMember]
        public string Featured { get; set; } 

        [DataMember]
        public string Meta_title { get; set; } 

        [DataMember]
        public string Meta_keywords { get; set; } 

        [DataMember]
        public string Meta_description { get; set; } 

        [DataMember]
        public string Konstruct_max { get; set; } 

        [DataMember]
        public string Cash { get; set; } 

        [DataMember]
        public string  Body { get; set; } 

        /// <summary>
        /// SQLite-net cannot store list or object properties as columns, so these four are ignored
        /// by the table and filled in from server replies.
        /// </summary>
        [DataMember]
        [Ignore]
        public List<Images> Images { get; set; }

        /// <summary>
        /// Images_one and Variants_one each hold a single element beside the matching list;
        /// Variants_one is typed as the Variants class, not the separate Variants_one class below.
        /// </summary>
        [DataMember]
        [Ignore]
        public Images Images_one { get; set; }

        [DataMember]
        [Ignore]
        public List<Variants> Variants { get; set; }

        [DataMember]
        [Ignore]
        public Variants Variants_one { get; set; }

        /// <summary>
        /// These three bools have no Ignore attribute, so SQLite-net stores them as integer columns
        /// of the product table.
        /// </summary>
        [DataMember]
        public bool Enable_price_list { get; set; }

        [DataMember]
        public bool Enable_price { get; set; }

        [DataMember]
        public bool Add_basket { get; set; }
    }

    /// <summary>
    /// Flattened product view: unlike Product, Images is a single string, Enable_price and
    /// Add_basket are strings rather than bools, and Price, Stock, Weight and Variant_id sit
    /// directly on the object.
    /// </summary>
    public class Product_view_class
    {
        public int Id { get; set; }
        public string Meta_title { get; set; }
        public string Meta_keywords { get; set; }
        public string Cash { get; set; }
        [DataMember]
        public string Body { get; set; }
        public string Meta_description { get; set; }
        public string Images { get; set; }
        public string Price { get; set; }
        public int Stock { get; set; }
        public string Weight { get; set; }
        public int Variant_id { get; set; }
        public string Enable_price { get; set; }
        public string Add_basket { get; set; }

        public List<Variants> Variants { get; set; }

        [DataMember]
        public Variants Variants_one { get; set; }
    }

    /// <summary>
    /// Every payment reply field is a string with no default, so an unset one reads as null.
    /// </summary>
    public class CheckOrders_Payment
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string Status_text { get; set; }
        public string Return_url { get; set; }
        public string Confirmation_url { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Delivery_price is text like the other fields, so it needs parsing before it can be added to
    /// a total.
    /// </summary>
    public class Check_Cost_Delivery
    {
        public string Succes { get; set; }
        public string Delivery_price { get; set; }
        public string Error { get; set; }
    }

    [DataContract]
    [Table("account")]
    public class Account
    {
        /// <summary>
        /// Id is the only primary key in this file, so SQLite-net rejects a second Insert with the
        /// same Id, while InsertOrReplace overwrites the existing row.
        /// </summary>
        [DataMember]
        [PrimaryKey]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Streets { get; set; }

        [DataMember]
        public string Home { get; set; }

        [DataMember]
        public int Residence { get; set; }

        [DataMember]
        public string Contact { get; set; }

        [DataMember]
        public int Site_activate { get; set; }

        /// <summary>
        /// Emails has no DataMember, so DataContractSerializer leaves it out, while SQLite-net
        /// still stores it as a column.
        /// </summary>
        public string Emails { get; set; }

        [DataMember]
        public int Bals { get; set; }

        [DataMember]
        public string Adres { get; set; }
    }

    [DataContract]
    [Table("Variants")]
    public class Variants
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Product_id links each variant row to Product.Id; one product can have several variants,
        /// ordered by the integer Position.
        /// </summary>
        [DataMember]
        public int Product_id { get; set; }

        [DataMember]
        public int Stock { get; set; }

        [DataMember]
        public string Price { get; set; }

        [DataMember]
        public string Compare_price { get; set; }

        [DataMember]
        public string Sku { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Position { get; set; }

        [DataMember]
        public string Weight { get; set; }
    }

    /// <summary>
    /// Has the same nine members as Variants but no Table attribute, so it is not bound to the
    /// Variants table name.
    /// </summary>
    [DataContract]
    public class Variants_one
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int Product_id { get; set; }

        [DataMember]
        public int Stock { get; set; }

        [DataMember]
        public string Price { get; set; }

        [DataMember]
        public string Compare_price { get; set; }

        [DataMember]
        public string Sku { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Position { get; set; }

        [DataMember]
        public string Weight { get; set; }
    }

    /// <summary>
    /// Version and Version_code share the same shape: one string per platform.
    /// </summary>
    public class Version
    {
        public string Android { get; set; }
        public string iOS { get; set; }
    }

    public class App_enabled
    {
        public string values { get; set; }
    }

    public class Version_code
    {
        public string Android { get; set; }
        public string iOS { get; set; }
    }
}
