/*
 * Runs at startup: it refreshes the activity list in the background, then either goes straight to
 * the main page or first logs in again with credentials saved in a user file. After a successful
 * login it loads notifications and swaps the splash page out for the tabbed main page. Failed
 * connection or login checks show alerts on the main thread. Their retry buttons call ContinueWork
 * again from the start. ExecuteLogin writes the failure text into ErrorMessage, which the alert
 * reads, and isChecked allows only one retry after a server-address switch per page instance.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using LanroLin.Model;
using Plugin.Connectivity;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        string ErrorMessage = "Error";
        private bool isChecked;
        private ObservableCollection<Model.Notification> notifications;

        public SplashPage()
        {
            InitializeComponent();
            // The continuation runs whether UpdateActivities returned true, false or threw, and
            // its result is ignored. ContinueWork then runs off the UI thread, which is why the
            // alerts and navigation are marshalled with BeginInvokeOnMainThread.
            Task.Run(async () => { return await new WebServices().UpdateActivities(); }).ContinueWith((x) => ContinueWork());
        }

        private async void ContinueWork()
        {
            if (DependencyService.Get<IFileService>().IsFileExist("User.txt"))
            {
                // App.user must hold the stored Username and Password before ExecuteLogin runs,
                // because the login reads them from there.
                App.user = JsonConvert.DeserializeObject<User>(DependencyService.Get<IFileService>().GetUserFile("User.txt"));
                using (UserDialogs.Instance.Loading("جار تسجيل الدخول....", null, null, true, MaskType.Black))
                {
                    await Task.Delay(100);
                    if (!await App.IsConnected())
                    {
                        // The alert is shown on the main thread, and its ok tries again.
                        Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("تنبيه", App.errorMessage, "ok");
                                ContinueWork();
                            });
                        return;
                    }
                    // On false, ErrorMessage already holds the text chosen by ExecuteLogin for
                    // this failure.
                    if (await ExecuteLogin())
                        await GoToMain();
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (await DisplayAlert("تنبيه", ErrorMessage, "اعادة المحاولة", "الغاء"))
                                {
                                    // Retrying repeats the whole flow, including reading the file
                                    // again. isChecked is not reset here, so a later tunnel
                                    // mismatch fails without switching servers.
                                    ContinueWork();
                                }
                                else
                                {
                                    // Declining the retry ends the process outright instead of
                                    // leaving the splash page on screen.
                                    System.Environment.Exit(0);
                                    return;
                                }
                            });
                    }
                }
            }
            else
                await GoToMain();
        }

        private async Task GoToMain()
        {
            // Any null reply falls back to an empty collection, so the page never receives null.
            notifications = await new WebServices().GetNotifications(App.user.ID);
            if (notifications == null)
            {
                notifications = new ObservableCollection<Model.Notification>();
            }
            else if (notifications.Count > 0 && notifications[0].Msg != null)
            {
                // A list whose first item carries Msg is treated as an error reply and replaced
                // with an empty collection.
                notifications = new ObservableCollection<Model.Notification>();
            }
            // The static list is assigned before MainTabbedPage is built, so the notifications
            // page can read it.
            NotificationsPage.Notifications = notifications;
            Device.BeginInvokeOnMainThread(() =>
                {
                    // Inserting the main page beneath this one and then popping leaves the splash
                    // page off the back stack.
                    Navigation.InsertPageBefore(new MainTabbedPage(), this);
                    Navigation.PopAsync();
                });
        }

        private async Task<bool> ExecuteLogin()
        {
            // A reply with a null Msg means success. A non-null Msg is a server message, and the
            // checks below classify it in order.
            var result = await new WebServices().Login(App.user.Username, App.user.Password);
            if (result == null)
            {
                ErrorMessage = "حدث خطأ أثناء الاتصال";
                return false;
            }
            if (result.Msg != null)
            {
                if (result.Msg.Contains("Error:"))
                {
                    ErrorMessage = result.Msg;
                    return false;
                }
                if (result.Msg == "EMPTY")
                {
                    ErrorMessage = "اسم المستخدم أو كلمة المرور غير صحيحة";
                    return false;
                }
                // For example, if SERVER_ADDRESS is "a" and the refreshed list's first _IP is "b",
                // the address becomes "b", isChecked turns true and login runs once more. A second
                // mismatch then fails. If the address already matches, the login fails at once.
                if (result.Msg.Contains("Tunnel") && result.Msg.Contains("not found"))
                {
                    if (await new WebServices().UpdateActivities())
                    {
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                return await ExecuteLogin();
                            }
                            else
                            {
                                ErrorMessage = "المنظومة غير متصلة بالانترنت حاليا \n حاول لاحقا";
                                return false;
                            }
                        }
                        else
                        {
                            ErrorMessage = "المنظومة غير متصلة بالانترنت حاليا \n حاول لاحقا";
                            return false;
                        }
                    }
                    else
                    {
                        ErrorMessage = "حدث خطأ أثناء التحديث";
                        return false;
                    }
                }
                if (result.Msg.Contains("نسخة غير مرخصة"))
                {
                    ErrorMessage = "هذه المنظومة غير مرخصة";
                    return false;
                }
                if (result.Msg.Contains("UPDATE"))
                {
                    ErrorMessage = "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة";
                    return false;
                }
            }
            else
            {
                App.user = result;
                return true;
            }
            // A message that matches none of the checks ends here, and ErrorMessage keeps whatever
            // it held before.
            return false;
        }
    }
}
