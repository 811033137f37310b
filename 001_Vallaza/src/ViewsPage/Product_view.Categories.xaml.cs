/*
 * Loads products from the local SQLite store into Categories_List2, filtered by the category id
 * saved in the "children_id" preference, and shows or hides a strip of that category's
 * sub-categories. GetCategoriesList picks a category id, sets the shared field parents_id_chil and
 * fills both views. Selecting a sub-category in the strip then narrows the product list to that
 * sub-category. The selection handler reuses parents_id_chil, so GetCategoriesList must run first.
 * Each product row also gets its full Variants list through a query per product.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.ViewsPage
{
    public partial class Product_view : ContentPage
    {
        private async Task GetCategoriesList()
        {
            try
            {
                // A missing preference gives 0, which both branches below read as "no parent
                // filter".
                parents_id_chil = Preferences.Get("children_id", 0);


                // Sub-categories of the chosen id; for example, with children_id 7, any
                // categories_children rows whose parent_id is 7 fill the strip.
                List<Categories_children> children_list = _connection.QueryAsync<Categories_children>
                           ("SELECT * FROM categories_children  where parent_id=?", parents_id_chil).Result;
                List<Product_view_class> Mdl;
                // With sub-categories, products are matched through categories_children; without
                // them, products are matched directly on product_categories.category_id. So for id
                // 7 with no children, only products linked to category 7 are listed.
                if (children_list.Count > 0)
                {
                    children_view.IsVisible = true;
                    children_view.HeightRequest = 30;
                    children_view.ItemsSource = children_list;
                    if (parents_id_chil == 0)
                    {
                        // cash_price is pasted straight into the SQL text after product.body. Each
                        // scalar subquery takes the first row it finds, so Images is the lowest-id
                        // image, and price, stock, weight and variant_id come from the cheapest
                        // variant. For variants priced 5, 3 and 8, price is 3 and Enable_price is
                        // 'True'. With one variant it is 'False', and with none it is null.
                        // add_basket is 1 when the basket holds the product. The joins return a
                        // product once per matching category link.
                        Mdl = _connection.QueryAsync<Product_view_class>
                             ("SELECT product.id,product.meta_title,product.meta_keywords,product.body" + cash_price + ",product.meta_description,(select filename from Images where product_id = product.id order by id) as Images,  (select price from Variants where product_id = product.id order by price) as price, (select stock from Variants where product_id = product.id order by price) as stock,(select weight from Variants where product_id = product.id order by price) as weight,(select id from Variants where   product_id = product.id order by price) as variant_id ,(select case when count(product_id)>1 then 'True' else 'False' end from variants where product_id=product.id group by product_id) as Enable_price,  (case when (select 1 from basket where id_product=product.id)  then 1 else 0 end )as add_basket,product.variants FROM product ,product_categories,categories_children  where categories_children.id=product_categories.category_id and   product.id = product_categories.product_id ").Result;
                    }
                    else
                    {
                        children_view.IsVisible = true;
                        // Same columns, limited to products in any child category of
                        // parents_id_chil.
                        Mdl = _connection.QueryAsync<Product_view_class>
                          ("SELECT product.id,product.meta_title,product.meta_keywords,product.body" + cash_price + ",product.meta_description,(select filename from Images where product_id = product.id order by id) as Images,  (select price from Variants where product_id = product.id order by price) as price, (select stock from Variants where product_id = product.id order by price) as stock,(select weight from Variants where product_id = product.id order by price) as weight,(select id from Variants where   product_id = product.id order by price) as variant_id ,(select case when count(product_id)>1 then 'True' else 'False' end from variants where product_id=product.id group by product_id) as Enable_price,  (case when (select 1 from basket where id_product=product.id)  then 1 else 0 end )as add_basket,product.variants FROM product ,product_categories,categories_children  where categories_children.id=product_categories.category_id and   product.id = product_categories.product_id and  categories_children.parent_id= ?", parents_id_chil).Result;
                    }

                }
                else
                {
                    // A height of 0 collapses the empty strip so it takes no space.
                    children_view.IsVisible = false;
                    children_view.HeightRequest = 0;
                    if (parents_id_chil == 0)
                    {

                        Mdl = _connection.QueryAsync<Product_view_class>
                             ("SELECT product.id,product.meta_title,product.meta_keywords,product.body" + cash_price + ",product.meta_description,(select filename from Images where product_id = product.id order by id) as Images,  (select price from Variants where product_id = product.id order by price) as price, (select stock from Variants where product_id = product.id order by price) as stock,(select weight from Variants where product_id = product.id order by price) as weight,(select id from Variants where   product_id = product.id order by price) as variant_id ,(select case when count(product_id)>1 then 'True' else 'False' end from variants where product_id=product.id group by product_id) as Enable_price,   (case when (select 1 from basket where id_product=product.id)  then 1 else 0 end )as add_basket,product.variants FROM product ,product_categories  where    product.id = product_categories.product_id  ").Result;
                    }
                    else
                    {

                        // Matches the chosen id as a category itself, since it has no children to
                        // expand.
                        Mdl = _connection.QueryAsync<Product_view_class>
                          ("SELECT product.id,product.meta_title,product.meta_keywords,product.body" + cash_price + ",product.meta_description,(select filename from Images where product_id = product.id order by id) as Images,  (select price from Variants where product_id = product.id order by price) as price, (select stock from Variants where product_id = product.id order by price) as stock,(select weight from Variants where product_id = product.id order by price) as weight,(select id from Variants where   product_id = product.id order by price) as variant_id ,(select case when count(product_id)>1 then 'True' else 'False' end from variants where product_id=product.id group by product_id) as Enable_price,  (case when (select 1 from basket where id_product=product.id)  then 1 else 0 end )as add_basket,product.variants FROM product ,product_categories  where    product.id = product_categories.product_id and  product_categories.category_id= ?", parents_id_chil).Result;

                    }
                }
                // Attaches every variant of each product, not only the cheapest one chosen above,
                // as one query per product.
                for (int i = 0; i < Mdl.Count; i++)
                {
                    Mdl[i].Variants = _connection.QueryAsync<Variants>("SELECT  * FROM Variants where  product_id=?", Mdl[i].Id).Result;
                }

                try
                {
                    if (Mdl.Count > -1)
                    {

                        // Assigning a new list replaces the whole displayed set; any exception
                        // here or above is swallowed and leaves the previous list shown.
                        Categories_List2.ItemsSource = Mdl;


                    }
                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows only the products of the tapped sub-category and moves the "True" Active marker
        /// from the previous sub-category to the new one.
        /// </summary>
        async void Categories_List_left_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Becomes null when nothing is selected; the value is then passed as the first
                // query parameter.
                var child_id = (e.CurrentSelection.FirstOrDefault() as Categories_children)?.Id.ToString();

                Categories_children preont = (Categories_children)e.PreviousSelection.FirstOrDefault();
                // On the first selection there is no previous item to clear.
                if (preont != null)
                {
                    preont.Active = "False";

                }

                // With an empty selection this is null, the assignment throws, and the catch below
                // leaves the list unchanged.
                Categories_children nowedit = (Categories_children)e.CurrentSelection.FirstOrDefault();
                nowedit.Active = "True";
                // Requires the selected category id and that its parent_id equals the
                // parents_id_chil set by GetCategoriesList. Unlike the queries above, add_basket
                // is read from product.add_basket rather than checked against the basket table.
                var product_rows = _connection.QueryAsync<Product_view_class>
                 ("SELECT product.id,product.meta_title,product.meta_keywords,product.body" + cash_price + ",product.meta_description,(select filename from Images where product_id = product.id order by id) as Images,  (select price from Variants where product_id = product.id order by price) as price, (select stock from Variants where product_id = product.id order by price) as stock,(select weight from Variants where product_id = product.id order by price) as weight,(select id from Variants where   product_id = product.id order by price) as variant_id ,(select case when count(product_id)>1 then 'True' else 'False' end from variants where product_id=product.id group by product_id) as Enable_price,product.add_basket,product.variants FROM product ,product_categories,categories_children  where categories_children.id=product_categories.category_id and categories_children.id=?  and  product.id = product_categories.product_id and  categories_children.parent_id= ?", child_id, parents_id_chil).Result;

                // Loads the full variant list for each row, as in GetCategoriesList.
                for (int i = 0; i < product_rows.Count; i++)
                {
                    product_rows[i].Variants = _connection.QueryAsync<Variants>("SELECT  * FROM Variants where  product_id=?", product_rows[i].Id).Result;
                }

                Categories_List2.ItemsSource = product_rows;

            }
            catch (Exception ex)
            {

            }
        }

    }
}
