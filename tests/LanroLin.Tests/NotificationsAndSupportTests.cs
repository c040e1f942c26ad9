using Xunit;

namespace LanroLin.Tests
{
    public class NotificationsAndSupportTests
    {
        const string Empty = "لا يوجد اشعارات حاليا";

        [Fact]
        public void NotificationsShowAfterALoginAndViewingThemDeletesThemOnTheServer()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("tab 3");
                session.WaitFor("(NotificationsPage)", "NotificationsListView: (empty)", Empty);
                session.Do("tab 1");
                session.Do("tap LogImage");
                session.LogIn("ali", "1234", true);
                session.WaitForHome(true);
                session.WaitFor("3 الاشعارات (2)");

                session.Do("tab 3");
                var shown = session.WaitFor("NotificationsListView:\n  1. تم تجهيز طلبك السابق\n  2. عروض جديدة هذا الأسبوع");
                Assert.DoesNotContain(Empty, shown);
                session.Phone.WaitFor(s => new WebServices().GetNotifications("1").Result[0].Msg == "EMPTY", 10, "the notifications deleted on the server");

                session.Restart();
                session.WaitForHome(true);
                session.Do("tab 3");
                var next = session.WaitFor(Empty);
                Assert.Contains("3 *الاشعارات*\n", next);
            }
        }

        [Fact]
        public void SupportListsThePhonesAndOpensWhatsAppInThe218FormOrTheSmsComposer()
        {
            using (var session = new Session())
            {
                session.WaitForHome(false);
                session.Do("network off");
                session.Do("tap whatsapp.png");
                session.WaitFor("alert: تنبيه | لا يوجد اتصال بالانترنت | [ok]");
                session.Do("answer ok");
                session.Do("network on");

                session.Do("tap whatsapp.png");
                session.WaitFor("(SupportPage)", "  5. 218956789012 | رقم الهاتف | [WhatsApp] | [رسالة نصية]");
                session.Do("tap رسالة نصية 2");
                session.WaitFor("opened: sms:00218923456789?body=");
                for (int row = 1; row <= 5; row++)
                    session.Do("tap WhatsApp " + row);
                session.WaitFor("opened: whatsapp://send?phone=+218912345678&text=\n", "opened: whatsapp://send?phone=+218923456789&text=\n",
                    "opened: whatsapp://send?phone=+218945678901&text=\n", "opened: whatsapp://send?phone=+218925551234&text=\n",
                    "opened: whatsapp://send?phone=+218956789012&text=\n");
            }
        }
    }
}
