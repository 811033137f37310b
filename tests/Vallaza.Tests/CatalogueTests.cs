using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Toast;
using Vallaza.Models;
using Vallaza.ViewsPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Vallaza.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void Banners_move_on_every_5_seconds_and_wrap_after_the_last()
        {
            using (var run = AppRun.Start())
            {
                var banners = AppRun.Field<CollectionView>(run.Shown<Menu_main>(), "banner_view");
                var shown = new List<int>();
                banners.ScrollToRequested += (s, e) => shown.Add(e.Index);
                Assert.True(run.RunUntil(() => shown.Count >= 3, 20));
                Assert.Equal(new[] { 1, 0, 1 }, shown.Take(3));
            }
        }

        [Fact]
        public void A_category_tile_opens_the_submenu_when_it_has_children_and_the_product_list_when_not()
        {
            using (var run = AppRun.Start())
            {
                var tiles = AppRun.Field<CollectionView>(run.Shown<Menu_main>(), "Categories_List2");
                AppRun.TouchItem(tiles, AppRun.Items<Categories>(tiles).Single(c => c.Name == "Напитки"));
                var products = run.WaitFor<Product_view>();
                Assert.Equal(new[] { 103 }, AppRun.Items<Product_view_class>(AppRun.Field<CollectionView>(products, "Categories_List2")).Select(p => p.Id));

                run.Drawer("Меню");
                tiles = AppRun.Field<CollectionView>(run.WaitFor<Menu_main>(), "Categories_List2");
                AppRun.TouchItem(tiles, AppRun.Items<Categories>(tiles).Single(c => c.Name == "Пицца"));
                var submenu = run.WaitFor<Menu_children>();
                Assert.Null(run.Shown<Product_view>());
                Assert.Equal(new[] { 11, 12 }, AppRun.Items<Categories_children>(AppRun.Field<ListView>(submenu, "Categories_List2")).Select(c => c.Id));
            }
        }

        [Fact]
        public void Submenu_cards_open_the_product_list_of_the_child_and_its_panel_closes_fully()
        {
            using (var run = AppRun.Start())
            {
                Preferences.Set("Menu_children", 1);
                var submenu = run.Open<Menu_children>((int)MenuItemType.submenu);
                var overlay = AppRun.Field<ContentView>(submenu, "FilterOverlay");
                AppRun.Tap(AppRun.Field<StackLayout>(submenu, "stckHome"));
                Assert.True(run.RunUntil(() => overlay.IsVisible && overlay.TranslationX == 0));
                AppRun.Tap(overlay);
                Assert.True(run.RunUntil(() => overlay.TranslationX == -500 && overlay.Opacity == 0));

                var cards = AppRun.Field<ListView>(submenu, "Categories_List2");
                cards.SelectedItem = AppRun.Items<Categories_children>(cards).Single(c => c.Id == 12);
                var products = run.WaitFor<Product_view>();
                Assert.Equal(12, Preferences.Get("children_id", 0));
                Assert.Equal(new[] { 102 }, AppRun.Items<Product_view_class>(AppRun.Field<CollectionView>(products, "Categories_List2")).Select(p => p.Id));
            }
        }

        [Fact]
        public void Product_list_shows_the_childrens_products_and_a_chip_filters_them()
        {
            using (var run = AppRun.Start())
            {
                Preferences.Set("children_id", 1);
                var page = run.Open<Product_view>((int)MenuItemType.menu_list);
                var strip = AppRun.Field<CollectionView>(page, "children_view");
                var list = AppRun.Field<CollectionView>(page, "Categories_List2");
                Assert.True(strip.IsVisible);
                Assert.Equal(new[] { 101, 102 }, AppRun.Items<Product_view_class>(list).Select(p => p.Id).OrderBy(id => id));

                var pepperoni = AppRun.Items<Categories_children>(strip).Single(c => c.Id == 12);
                var chip = AppRun.Item(strip, pepperoni);
                AppRun.Tap(chip);
                Assert.True(run.RunUntil(() => AppRun.Items<Product_view_class>(list).Count == 1));
                Assert.Equal(102, AppRun.Items<Product_view_class>(list).Single().Id);
                Assert.Equal("True", pepperoni.Active);
                Assert.Equal(Color.LightCoral, chip.BackgroundColor);

                Preferences.Set("children_id", 2);
                run.Drawer("Акции");
                run.WaitFor<Ivent_page>();
                page = run.Open<Product_view>((int)MenuItemType.menu_list);
                Assert.False(strip.IsVisible);
            }
        }

        [Fact]
        public void Product_card_adds_to_the_basket_once_per_variant_and_the_picker_switches_the_variant()
        {
            using (var run = AppRun.Start())
            {
                Preferences.Set("children_id", 11);
                var page = run.Open<Product_view>((int)MenuItemType.menu_list);
                var list = AppRun.Field<CollectionView>(page, "Categories_List2");
                var card = AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single());
                var add = AppRun.Named<Button>(card, "but_add");
                Assert.Equal("В КОРЗИНУ", add.Text);
                Assert.Equal("350.00 руб.", AppRun.Named<Label>(card, "Price").Text);

                AppRun.Click(add);
                run.RunUntil(() => AppRun.Items<Product_view_class>(list).Single().Add_basket == "1");
                AppRun.Click(AppRun.Named<Button>(AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single()), "Button_pl"));
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Sum(b => b.Count) == 2));
                var line = run.Db<Basket>("select * from basket").Single();
                Assert.Equal(1011, line.Variants);
                card = AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single());
                Assert.Equal("В КОРЗИНЕ", AppRun.Named<Button>(card, "but_add").Text);
                Assert.False(AppRun.Named<Button>(card, "but_add").IsEnabled);

                var picker = AppRun.Named<Picker>(card, "ccc");
                picker.SelectedItem = ((IEnumerable<Variants>)picker.ItemsSource).Single(v => v.Id == 1012);
                card = AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single());
                Assert.Equal("550.00 руб.", AppRun.Named<Label>(card, "Price").Text);
                AppRun.Click(AppRun.Named<Button>(card, "Button_pl"));
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket").Count == 2));
                AppRun.Click(AppRun.Named<Button>(AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single()), "Button_min"));
                Assert.True(run.RunUntil(() => run.Db<Basket>("select * from basket where variants=1011").Single().Count == 1));
            }
        }

        [Fact]
        public void Out_of_stock_products_cannot_be_added()
        {
            using (var run = AppRun.Start())
            {
                Preferences.Set("children_id", 2);
                var list = AppRun.Field<CollectionView>(run.Open<Product_view>((int)MenuItemType.menu_list), "Categories_List2");
                var add = AppRun.Named<Button>(AppRun.Item(list, AppRun.Items<Product_view_class>(list).Single()), "but_add");
                Assert.Equal("Нет в наличии", add.Text);
                Assert.False(add.IsEnabled);
            }
        }
    }
}
