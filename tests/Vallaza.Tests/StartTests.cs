using System.Linq;
using Firebase.Database;
using Vallaza.ViewsPage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Vallaza.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_shows_menu_with_the_servers_categories_and_banners_and_fills_the_tables()
        {
            using (var run = AppRun.Start())
            {
                Assert.IsType<MainPage>(Platform.ShownPages[0]);
                var menu = run.Shown<Menu_main>();
                run.RunUntil(() => AppRun.Items<Categories>(menu.FindByName<CollectionView>("Categories_List2")).Any(c => c.Children != null));
                var categories = AppRun.Items<Categories>(menu.FindByName<CollectionView>("Categories_List2"));
                Assert.Equal(run.Server.Shop.Categories.Select(c => c.Name), categories.Select(c => c.Name));
                Assert.Equal(2, AppRun.Items<Baners>(menu.FindByName<CollectionView>("banner_view")).Count);
                run.RunUntil(() => run.Db<Images>("select * from Images").Count == 4);
                Assert.Equal(3, run.Db<Categories>("select * from categories").Count);
                Assert.Equal(2, run.Db<Categories_children>("select * from categories_children").Count);
                Assert.Equal(4, run.Db<Product>("select id from product").Count);
                Assert.Equal(5, run.Db<Variants>("select * from Variants").Count);
                Assert.Equal(4, run.Db<CategoriesProduct>("select * from product_categories").Count);
            }
        }
    }
}
