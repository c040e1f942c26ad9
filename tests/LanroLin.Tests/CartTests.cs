using System.IO;
using Xunit;

namespace LanroLin.Tests
{
    public class CartTests
    {
        /// <summary>Opens a home product, picks a unit and taps + the given times.</summary>
        static void Choose(Session session, int product, int unit, int plus)
        {
            session.Do("item ProductsCollection " + product);
            session.WaitFor("(ProductDetailsPage)");
            session.Do("pick ContainerPicker " + unit);
            for (int i = 0; i < plus; i++)
                session.Do("tap +");
        }

        static void Add(Session session, int product, int unit, int plus)
        {
            Choose(session, product, unit, plus);
            session.Do("tap اضافة");
            session.WaitFor("(MainPage)", "toast: تمت اضافة الصنف");
        }

        static string Cart(Session session) => File.ReadAllText(Path.Combine(session.Documents, "Cart.txt"));

        [Fact]
        public void ProductDetailsAddTheChosenUnitAndQuantityToTheCart()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Choose(session, 1, 1, 3);
                session.Do("tap -");
                session.WaitFor("ContainerPicker: <حبة>", "QuantityText: \"2\"", "حبة: 2 دينار / كرتون: 22 دينار\nالسعر :");
                session.Do("tap اضافة");
                session.WaitFor("(MainPage)", "toast: تمت اضافة الصنف", "2 السلة (1)");
                Assert.Contains("\"ChosenContainer\":\"حبة\"", Cart(session));
                Assert.Contains("\"QuantitySold\":\"2\"", Cart(session));
                Assert.Contains("\"Total\":\"4\"", Cart(session));
            }
        }

        [Fact]
        public void AZeroQuantityIsNotAdded()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Choose(session, 1, 1, 0);
                session.Do("tap اضافة");
                session.WaitFor("alert: تنبيه | يرجى اختيار الكمية قبل الاستمرار | [ok]", "(ProductDetailsPage)");
                Assert.False(File.Exists(Path.Combine(session.Documents, "Cart.txt")));
            }
        }

        [Fact]
        public void OpeningAProductAlreadyInTheCartEditsItsLine()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Add(session, 1, 2, 1);
                session.Do("item ProductsCollection 1");
                session.WaitFor("(ProductDetailsPage)", "ContainerPicker: <كرتون>", "QuantityText: \"1\"", "[حفظ]");
                session.Do("tap +");
                session.Do("tap حفظ");
                session.WaitFor("(MainPage)", "toast: تم تعديل الصنف", "2 السلة (1)");
                Assert.Contains("\"ChosenQuantity\":\"2\"", Cart(session));
                Assert.DoesNotContain("\"ChosenQuantity\":\"1\"", Cart(session));
            }
        }

        [Fact]
        public void TheCartTabListsFiltersEditsDeletesAndKeepsItsLinesAcrossStarts()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Add(session, 1, 2, 1);
                Add(session, 2, 1, 3);
                session.Do("tab 2");
                session.WaitFor("  1. أرز بسمتي | كرتون | العبوة: | 1 | الكمية: | 22 | الاجمالي:",
                    "  2. سكر أبيض | حبة | العبوة: | 3 | الكمية: | 8.25 | الاجمالي:", "30.25 دينار", "2 *السلة* (2)");

                session.Do("type searchBar سكر");
                var filtered = session.WaitFor("ProductsListView:\n  1. سكر أبيض");
                Assert.DoesNotContain("أرز", filtered);
                session.Do("type searchBar ");

                session.Do("item ProductsListView 1");
                session.WaitFor("(ProductDetailsPage)", "[حفظ]", "QuantityText: \"1\"");
                session.Do("tap +");
                session.Do("tap حفظ");
                session.WaitFor("(CartPage)", "toast: تم تعديل الصنف", "  1. أرز بسمتي | كرتون | العبوة: | 2 | الكمية: | 44 | الاجمالي:", "52.25 دينار");

                session.Do("menu ProductsListView 2 حذف");
                var left = session.WaitFor("2 *السلة* (1)", "44 دينار");
                Assert.DoesNotContain("سكر أبيض", left);

                session.Restart();
                session.WaitForHome(true);
                session.WaitFor("2 السلة (1)");
                session.Do("tab 2");
                session.WaitFor("  1. أرز بسمتي | كرتون | العبوة: | 2 | الكمية: | 44 | الاجمالي:");
                session.Do("menu ProductsListView 1 حذف");
                session.WaitFor("1 *الرئيسية*", "2 السلة (0)");
                Assert.Equal("[]", Cart(session).Trim());
            }
        }

        static void SendInvoice(Session session, string note)
        {
            session.Do("tab 2");
            session.WaitFor("(CartPage)");
            session.Do("tap ارسال الفاتورة");
            session.WaitFor("popup (NotesPopupPage):");
            session.Do("type NoteText " + note);
            session.Do("tap ارسال الفاتورة");
        }

        [Fact]
        public void ASentInvoiceIsSavedAndEmptiesTheCart()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Add(session, 1, 2, 1);
                SendInvoice(session, "بسرعة");
                session.WaitFor("alert: تنبيه | تم ارسال الفاتورة بنجاح | [ok]");
                session.Do("answer ok");
                session.WaitFor("1 *الرئيسية*", "2 السلة (0)");
                Assert.Equal("[]", Cart(session).Trim());
                session.Phone.WaitFor(s => session.Server.Output.Contains("from ali 0911111111 / بسرعة"), 10, "the printed invoice");
                Assert.Contains("  أرز بسمتي x 12", session.Server.Output);
            }
        }

        [Fact]
        public void AnInvoiceOverTheStockIsRefusedAndTheCartEmptiedForGood()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Add(session, 1, 2, 11);
                SendInvoice(session, "");
                session.WaitFor("alert: تنبيه | بعض الأصناف نفذت كميتها قبل أن تتم عملية الارسال ،سيتم الأن حذفها من السلة | [ok]");
                session.Do("answer ok");
                session.WaitFor("(CartPage)", "ProductsListView: (empty)", "2 *السلة* (0)");
                Assert.Equal("[]", Cart(session).Trim());
                session.Restart();
                session.WaitForHome(true);
                session.WaitFor("2 السلة (0)");
            }
        }

        [Fact]
        public void SendingOfflineAlertsAndAGuestIsSentToLoginFirst()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                Add(session, 1, 1, 1);
                session.Do("network off");
                SendInvoice(session, "x");
                session.WaitFor("alert: تنبيه | لا يوجد اتصال بالانترنت | [ok]");
                session.Do("answer ok");
                session.Do("network on");

                session.Do("tab 1");
                session.Do("tap LogImage");
                session.Do("answer خروج");
                session.WaitFor("[LogImage: user.png]");
                session.Do("tab 2");
                session.Do("tap ارسال الفاتورة");
                session.WaitFor("(LoginPage)", "toast: يرجى تسجيل الدخول قبل الاستمرار");
                session.LogIn("ali", "1234", false);
                session.WaitFor("(CartPage)", "  1. أرز بسمتي");
            }
        }
    }
}
