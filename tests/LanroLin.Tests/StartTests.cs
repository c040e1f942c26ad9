using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms;
using Xunit;

namespace LanroLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheSplashThenTheTabsAndSavesTheActivityAddress()
        {
            using (var session = new Session())
            {
                session.WaitFor("(SplashPage)", "By Example Studio");
                var home = session.WaitFor("tabs: 1 *الرئيسية* | 2 السلة", "| 3 الاشعارات", "[LogImage: user.png]");
                Assert.DoesNotContain("SplashPage", home);
                var saved = File.ReadAllText(Path.Combine(session.Documents, "activities.txt"));
                Assert.Contains("\"ID\":\"1023\"", saved);
                Assert.Contains("\"_IP\":\"" + session.Server.Address + "\"", saved);
                Assert.Equal(session.Server.Address, WebServices.SERVER_ADDRESS);
            }
        }

        [Fact]
        public void FileServiceWritesChecksReadsAndDeletesInTheDocumentsFolder()
        {
            using (var session = new Session())
            {
                session.WaitFor("tabs:");
                var files = DependencyService.Get<IFileService>();
                files.WriteUserFile("first\nsecond", "Note.txt");
                Assert.True(File.Exists(Path.Combine(session.Documents, "Note.txt")));
                Assert.True(files.IsFileExist("Note.txt"));
                Assert.Equal("firstsecond", files.GetUserFile("Note.txt"));
                files.DeleteUserFile("Note.txt");
                Assert.False(files.IsFileExist("Note.txt"));
                files.DeleteUserFile("Note.txt");
            }
        }

        static Task<Stream> PickOnMainThread()
        {
            var picked = new TaskCompletionSource<Task<Stream>>();
            Looper.MainLooper.Post(() => picked.SetResult(DependencyService.Get<IPhotoPickerService>().GetImageStreamAsync()));
            return picked.Task.Result;
        }

        [Fact]
        public void PhotoPickerGivesThePickedFileOrNullWhenCancelled()
        {
            using (var session = new Session())
            {
                session.WaitFor("tabs:");
                var picture = Path.Combine(session.Phone.DataFolder, "photo.png");
                File.WriteAllBytes(picture, Encoding.ASCII.GetBytes("not really a png"));

                var pick = PickOnMainThread();
                session.WaitFor("chooser: Select Picture (image/*)");
                Assert.False(pick.IsCompleted);
                session.Do("choose " + picture);
                Assert.True(pick.Wait(TimeSpan.FromSeconds(20)));
                using (var stream = pick.Result)
                using (var reader = new StreamReader(stream))
                    Assert.Equal("not really a png", reader.ReadToEnd());

                var cancelled = PickOnMainThread();
                session.WaitFor("chooser: Select Picture");
                session.Do("choose cancel");
                Assert.True(cancelled.Wait(TimeSpan.FromSeconds(20)));
                Assert.Null(cancelled.Result);
                Assert.DoesNotContain("chooser:", session.Phone.Screen());
            }
        }

        [Fact]
        public void NotificationsShowNowOrWhenTheirAlarmGoesOff()
        {
            using (var session = new Session())
            {
                session.WaitFor("tabs:");
                var notifications = DependencyService.Get<INotificationManager>();
                notifications.SendNotification("طلبك", "تم الشحن");
                session.WaitFor("notification: طلبك: تم الشحن");

                notifications.SendNotification("تذكير", "السلة تنتظرك", DateTime.Now.AddSeconds(2));
                Assert.DoesNotContain("تذكير", session.Phone.Screen());
                session.WaitFor("notification: تذكير: السلة تنتظرك");
            }
        }
    }
}
