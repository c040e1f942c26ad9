using System.IO;
using Xunit;

namespace LanroLin.Tests
{
    public class AccountTests
    {
        [Fact]
        public void LoginReturnsHomeWithLogoutAndNotificationsAndKeepsTheLoginWhenAsked()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("tap LogImage");
                session.LogIn("ali", "1234", true);
                session.WaitForHome(true);
                session.WaitFor("3 الاشعارات (2)");
                Assert.Contains("\"Username\":\"ali\"", File.ReadAllText(Path.Combine(session.Documents, "User.txt")));
            }
        }

        [Fact]
        public void LoginRefusesEmptyFieldsAndAWrongPasswordAndKeepsNoLoginUnasked()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("tap LogImage");
                session.WaitFor("(LoginPage)");
                session.Do("tap تسجيل الدخول");
                session.WaitFor("toast: يرجى ملئ جميع الحقول");
                session.Do("type Username ali");
                session.Do("type Password 4321");
                session.Do("tap تسجيل الدخول");
                session.WaitFor("alert: تنبيه | اسم المستخدم أو كلمة المرور غير صحيحة | [ok]");
                session.Do("answer ok");

                session.Do("type Password 1234");
                session.Do("tap تسجيل الدخول");
                session.WaitForHome(true);
                Assert.False(File.Exists(Path.Combine(session.Documents, "User.txt")));
            }
        }

        [Fact]
        public void ASavedLoginLogsInAtTheStartOnceTheNetworkIsBack()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.Do("network off");
                session.WaitFor("(SplashPage)", "alert: تنبيه | لا يوجد اتصال بالانترنت | [ok]");
                session.Do("network on");
                session.Do("answer ok");
                session.WaitForHome(true);
                session.WaitFor("3 الاشعارات (2)");
            }
        }

        [Fact]
        public void ASavedLoginTheServerRefusesAlertsWithRetryAndCancel()
        {
            using (var session = new Session("{\"ID\":\"1\",\"Username\":\"ali\",\"Password\":\"old\"}"))
            {
                const string refused = "alert: تنبيه | اسم المستخدم أو كلمة المرور غير صحيحة | [اعادة المحاولة] [الغاء]";
                session.WaitFor("(SplashPage)", refused);
                session.Do("answer اعادة المحاولة");
                session.Phone.WaitFor(s => !s.Contains(refused), 30, "the retry");
                session.WaitFor("(SplashPage)", refused);
            }
        }

        [Fact]
        public void RegisterNeedsEveryFieldAndANewNameThenTheNewUserLogsIn()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("tap LogImage");
                session.WaitFor("(LoginPage)");
                session.Do("tap تسجيل");
                session.WaitFor("(RegisterPage)");
                session.Do("type Username ali");
                session.Do("tap تسجيل");
                session.WaitFor("toast: يرجى ملئ جميع الحقول");
                session.Do("type Email omar@example.com");
                session.Do("type Password 5555");
                session.Do("type Phone 0913333333");
                session.Do("type Company متجر عمر");
                session.Do("tap تسجيل");
                session.WaitFor("alert: تنبيه | هذا المستخدم موجود بالفعل يرجى ادخال اسم مستخدم اخر | [ok]");
                session.Do("answer ok");

                session.Do("type Username omar");
                session.Do("tap تسجيل");
                session.WaitFor("alert: تنبيه | تم تسجيل طلبك وسيتم تفعيل حسابك خلال 24 ساعة | [ok]");
                session.Do("answer ok");
                session.LogIn("omar", "5555", false);
                session.WaitForHome(true);
            }
        }

        [Fact]
        public void LogoutAsksFirstThenForgetsTheSavedLogin()
        {
            using (var session = new Session(Session.SavedLogin))
            {
                session.WaitForHome(true);
                session.Do("tap LogImage");
                session.WaitFor("alert: تنبيه | تسجيل الخروج؟ | [خروج] [الغاء]");
                session.Do("answer الغاء");
                session.Phone.WaitFor(s => !s.Contains("alert:"), 30, "the alert closed");
                Assert.Contains("[LogImage: logout.png]", session.Phone.Screen());
                Assert.True(File.Exists(Path.Combine(session.Documents, "User.txt")));

                session.Do("tap LogImage");
                session.Do("answer خروج");
                session.WaitFor("[LogImage: user.png]", "toast: تم تسجيل الخروج");
                Assert.False(File.Exists(Path.Combine(session.Documents, "User.txt")));
            }
        }

        [Fact]
        public void AGuestIsSentToLoginAndComesBackAfterIt()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("tap عرض جميع المجموعات");
                session.WaitFor("(LoginPage)", "toast: يرجى تسجيل الدخول قبل الاستمرار");
                session.Do("back");
                session.WaitForHome(false);

                session.Do("item ProductsCollection 2");
                var guest = session.WaitFor("(ProductDetailsPage)", "سكر أبيض");
                Assert.Contains("-\nالسعر :", guest);
                session.Do("tap اضافة");
                session.WaitFor("(LoginPage)", "toast: يرجى تسجيل الدخول قبل الاستمرار");
                session.LogIn("ali", "1234", false);
                session.WaitFor("(ProductDetailsPage)", "حبة: 2.75 دينار / كرتون: 30.25 دينار\nالسعر :");
            }
        }
    }
}
