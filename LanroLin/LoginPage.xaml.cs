using Acr.UserDialogs;
using LanroLin.Model;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set once the login has been retried against a refreshed server address; it is never
        /// reset, so a page instance allows at most one such retry.
        /// </summary>
        bool isChecked;
       async void GoBack(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
        public LoginPage()
        {
            InitializeComponent();
            Title = "تسجيل الدخول";
            NavigationPage.SetHasNavigationBar(this, false);
            // The server address comes from the first activity entry; ExecuteLogin may replace it
            // after refreshing that list.
            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
            NewAccount.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Navigation.PushAsync(new RegisterPage())),
                NumberOfTapsRequired = 1
            });
        }
        WebServices services = new WebServices();

        ObservableCollection<Notification> notifications = new ObservableCollection<Notification>();
        async Task<bool> ExecuteLogin()
        {
            User user = await services.Login(Username.Text.Trim(), Password.Text.Trim());
            if (user==null)
            {
                await DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok"); return false;
            }
            if (user.Msg!=null)
            {
                if (user.Msg.Contains("Error:"))
                {
                    await DisplayAlert("تنبيه", user.Msg, "ok");
                }
                else if (user.Msg == "EMPTY")
                {
                    await DisplayAlert("تنبيه", "اسم المستخدم أو كلمة المرور غير صحيحة", "ok");
                }
                // This check runs even after the "Error:" or "EMPTY" alerts above, so a message
                // matching both can show two alerts.
                if (user.Msg.Contains("Tunnel") && user.Msg.Contains("not found"))
                {
                    // A missing tunnel means the stored address may be stale, so the activity list
                    // is refreshed before any retry.
                    if (await services.UpdateActivities())
                    {
                        // Only a changed first address is worth a retry; the same address would
                        // fail the same way.
                        if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                        {
                            WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                            if (!isChecked)
                            {
                                isChecked = true;
                                // Recursion is bounded by isChecked: the second "Tunnel not found"
                                // reply ends with an alert instead of another call.
                                return await ExecuteLogin();
                            }
                            else
                            {
                                await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                                return false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                        return false;
                    }
                }
                if (user.Msg.Contains("نسخة غير مرخصة"))
                {
                    await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                    return false;
                }
                if (user.Msg.Contains("UPDATE"))
                {
                    await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                    return false;
                }
            }
            else
            {
                // A reply with no message counts as success; the user is stored app-wide for later
                // pages and the saved file.
                App.user = user;
                return true;
            }
            // Reached when Msg is set but matches none of the checks that return, including the
            // "Error:" and "EMPTY" cases, so login fails after their alerts.
            return false;
        }
        async void Login(object sender, EventArgs e)
        {
            // Entry.Text is null until the user types, so it is checked before Trim to avoid a
            // NullReferenceException.
            if (Username.Text!=null&& Password.Text != null)
            {
                if (!string.IsNullOrEmpty(Username.Text.Trim()) && !string.IsNullOrEmpty(Password.Text.Trim()))
                 {
                    using (UserDialogs.Instance.Loading("جار تسجيل الدخول....", null, null, true, MaskType.Clear))
                    {
                        // The short delay lets the loading dialog show before the connection check
                        // starts.
                        await Task.Delay(100);
                        if (!await App.IsConnected())
                        {
                            await DisplayAlert("تنبيه", App.errorMessage, "ok");
                            return;
                        }
                        if (await ExecuteLogin())
                        {
                            // Only a successful login is written to the file, and only when the
                            // user asked to stay signed in.
                            if (KeepLoginSwitch.IsChecked)
                            {
                                string data = JsonConvert.SerializeObject(App.user);
                                DependencyService.Get<IFileService>().WriteUserFile(data, "User.txt");
                            }
                            notifications = await new WebServices().GetNotifications(App.user.ID);
                            // A null reply, or a list whose first item carries a message, is taken
                            // as a failed fetch and replaced by an empty list, so the
                            // notifications page always gets a non-null collection.
                            if (notifications == null)
                                notifications = new ObservableCollection<Notification>();
                            else
                            if (notifications.Count>0)
                            {
                                if (notifications[0].Msg!=null)
                                {
                                    notifications = new ObservableCollection<Notification>();
                                }
                               
                            }
                            NotificationsPage.Notifications = notifications;

                            // The main page refresh and the pop are queued on the UI thread, since
                            // this code runs after several awaits.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MainPage.Instance.CheckLoginStatus();
                                Navigation.PopAsync();
                            });
                        }
                    }
                 }
                 else
                 {
                    var toast = new ToastConfig("يرجى ملئ جميع الحقول");
                    toast.SetDuration(3000);
                    toast.SetMessageTextColor(Color.Black);
                    toast.SetBackgroundColor(Color.FromHex("#F2AB53"));
                    UserDialogs.Instance.Toast(toast);
                 }
        
            }
            else
            {
                var toast = new ToastConfig("يرجى ملئ جميع الحقول");
                toast.SetDuration(3000);
                toast.SetMessageTextColor(Color.Black);
                toast.SetBackgroundColor(Color.FromHex("#F2AB53"));
                UserDialogs.Instance.Toast(toast);
            }
      
        }
    }
}
