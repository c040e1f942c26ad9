/*
 * Collects registration details from the page's entry fields and sends them through
 * WebServices.RegisterUser while a loading mask is shown. Register checks that the required fields
 * are filled and that a connection exists, then awaits ExecuteRegisterUser and closes the page
 * only when that returns true. ExecuteRegisterUser builds the User and turns each kind of server
 * reply into an alert and false, or into App.user and true. A tunnel-not-found reply refreshes the
 * activity list and may switch the server address and retry once, using isChecked as the guard.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanroLin {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage {

        /// <summary>
        /// Set just before the one retry after a server address switch and never cleared here, so a
        /// second tunnel failure on the same page instance shows an alert instead of retrying.
        /// </summary>
        bool isChecked = false;
        WebServices services = new WebServices();
        public RegisterPage() {
            InitializeComponent();
        }

        async void Register(object sender, EventArgs e) {

            // A field that was typed in and then cleared, or holds only spaces, counts as empty.
            if (string.IsNullOrWhiteSpace(Username.Text) || string.IsNullOrWhiteSpace(Password.Text) || string.IsNullOrWhiteSpace(Email.Text) || string.IsNullOrWhiteSpace(Phone.Text) || string.IsNullOrWhiteSpace(Company.Text)) {

                var toastConfig = new ToastConfig("يرجى ملئ جميع الحقول");
                toastConfig.SetDuration(1500);
                toastConfig.SetMessageTextColor(Color.Black);
                toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
                UserDialogs.Instance.Toast(toastConfig);

                
                return;
            }
            // Disposing the loading dialog when the using block ends hides it on every exit path,
            // including the early returns.
            using (var progress = UserDialogs.Instance.Loading("يرجى الانتظار...", null, null, true, MaskType.Black)) {


                await Task.Delay(100);
                if(!await App.IsConnected()) {
                    await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    return;
                }
                // Failures are already reported inside ExecuteRegisterUser, so a false result ends
                // here with the page still open.
                if ( await ExecuteRegisterUser()) {

                    await DisplayAlert("تنبيه", "تم تسجيل طلبك وسيتم تفعيل حسابك خلال 24 ساعة", "ok");


                    await Navigation.PopAsync();
                }
            }


        }

        async Task<bool> ExecuteRegisterUser() {
            
            User user = new User();
            user.Username = Username.Text.Trim();
            user.Email = Email.Text.Trim();
            user.Password = Password.Text.Trim();
            user.Phone = Phone.Text.Trim();
            user.Organization = Company.Text.Trim();


            // A present but blank address is sent as "-", while a null Text leaves Address at
            // whatever User holds by default.
            if (Address.Text != null) {
                if (Address.Text.Trim() == "") {
                    user.Address = "-";
                } else {
                    user.Address = Address.Text.Trim();
                }
            }

            

            // A null result is a network failure; other replies are told apart by exact match or
            // substring in this order, and anything unmatched is treated as user JSON.
            string result = await services.RegisterUser(user);
            if (result == null) {
                await DisplayAlert("Network error", "حدث خطا اثناء الاتصال بالمنظومة", "ok");
                return false;
            } else if (result == "Exist") {
                await DisplayAlert("تنبيه", "هذا المستخدم موجود بالفعل يرجى ادخال اسم مستخدم اخر", "ok");
                return false;
            } else if(result.Contains("Error:")){
                await DisplayAlert("تنبيه", result, "ok");
                return false;

            }else if(result.Contains("Tunnel") && result.Contains("not found")){
                if (await services.UpdateActivities()) {
                    // Example: if the server address is A and the refreshed first activity has IP
                    // B, the address becomes B and the call repeats once; if the IP is still A, a
                    // retry would reach the same server, so the offline alert is shown.
                    if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP) {
                        WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                        if (!isChecked) {
                            isChecked = true;
                            return await ExecuteRegisterUser();
                        } else {
                            await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                            return false;
                        }
                    } else {
                        await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                        return false;
                    }
                    
                } else {
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                    return false;
                }
                
                
            }else if(result.Contains("نسخة غير مرخصة")) {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
                return false;
            } else if(result.Contains("UPDATE")) {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
                return false;
            } else {
                // The successful reply body is parsed into a User and kept in the shared App.user
                // field.
                App.user = JsonConvert.DeserializeObject<User>(result);

                return true;
            }


        }
        async void GoBack(object sender, EventArgs e) {
            await Navigation.PopAsync();
        }

    }
}
