using Xunit;

namespace LanroLin.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void HomeShowsTurningCommercialsGroupsAndTheFirstGroupsProductsAndReloadsWhenPulled()
        {
            using (var session = new Session())
            {
                session.WaitFor("CommercialsListView <1/3>: تخفيضات على المواد الغذائية", "GroupCollectionView:\n  1. مواد غذائية\n  2. منظفات",
                    "ProductsCollection:\n  1. أرز بسمتي", "  10. فاصوليا بيضاء");
                session.WaitFor("CommercialsListView <2/3>: توصيل مجاني للطلبات الكبيرة");

                int asked = session.Server.Answered("/GetCommercials");
                session.Do("refresh Refresher");
                session.Phone.WaitFor(s => session.Server.Answered("/GetCommercials") > asked, 30, "the commercials asked again");
                var reloaded = session.WaitFor("ProductsCollection:\n  1. أرز بسمتي", "GroupCollectionView:\n  1. مواد غذائية");
                Assert.DoesNotContain("xxxxx", reloaded);
            }
        }

        [Fact]
        public void AllGroupsAreListedFilteredByNameAndReloadedWhenPulledAtTheTop()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Do("tap عرض جميع المجموعات");
                session.WaitFor("(GroupsPage)", "  1. مواد غذائية", "(rows 1-6 of 8)");

                Assert.Equal("it can't be pulled now", session.Phone.Do("refresh Refresher"));
                session.Do("scroll GroupsListView 8");
                session.Do("scroll GroupsListView 1");
                int asked = session.Server.Answered("/GetGroups/");
                session.Do("refresh Refresher");
                session.Phone.WaitFor(s => session.Server.Answered("/GetGroups/") > asked, 30, "the groups asked again");
                session.WaitFor("GroupsListView:\n  1. مواد غذائية", "(rows 1-6 of 8)");

                session.Do("type searchBar مش");
                var filtered = session.WaitFor("GroupsListView:\n  1. مشروبات\n");
                Assert.DoesNotContain("2. ", filtered);
                session.Do("type searchBar ");
                session.WaitFor("GroupsListView:\n  1. مواد غذائية");
            }
        }

        [Fact]
        public void SearchingGroupsThatDidNotLoadKeepsThePage()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Server.Dispose();
                session.Do("tap عرض جميع المجموعات");
                session.WaitFor("(GroupsPage)");
                session.Do("type searchBar مش");
                session.WaitFor("(GroupsPage)");
            }
        }

        [Fact]
        public void GroupProductsPageInTensSearchByNameAndRestoreWhenCleared()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Do("item GroupCollectionView 1");
                session.WaitFor("== مواد غذائية (GroupProductsPage) ==", "(rows 1-6 of 10)");

                session.Do("type searchBar ر");
                session.WaitFor("ProductsListView:\n  1. أرز بسمتي\n  2. سكر أبيض\n  3. زيت ذرة", "(rows 1-6 of 10)");
                session.Do("scroll ProductsListView 10");
                session.WaitFor("  10. زعتر", "(rows 5-10 of 13)");
                session.Do("type searchBar زيت");
                var found = session.WaitFor("ProductsListView:\n  1. زيت زيتون\n  2. زيت ذرة\n");
                Assert.DoesNotContain("3. ", found);
                session.Do("type searchBar ");
                session.WaitFor("ProductsListView:\n  1. أرز بسمتي", "(rows 1-6 of 10)");

                session.Do("scroll ProductsListView 10");
                session.WaitFor("(rows 5-10 of 20)");
                session.Do("scroll ProductsListView 20");
                session.WaitFor("  20. فول مدمس", "(rows 15-20 of 25)");

                session.Do("item ProductsListView 17");
                session.WaitFor("(ProductDetailsPage)", "زعتر");
            }
        }

        [Fact]
        public void AnEmptyGroupSaysSoAndGoesBack()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Do("item GroupCollectionView 3");
                session.WaitFor("alert: تنبيه | لا يوجد اصناف في هذه المجموعة | [ok]");
                session.Do("answer ok");
                session.WaitFor("(MainPage)");
            }
        }

        [Fact]
        public void LoadingTheNextPageOfflineAlerts()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Do("item GroupCollectionView 1");
                session.WaitFor("(rows 1-6 of 10)");
                session.Do("network off");
                session.Do("scroll ProductsListView 10");
                session.WaitFor("alert: تنبيه | لا يوجد اتصال بالانترنت | [ok]", "(rows 5-10 of 10)");
            }
        }
    }
}
