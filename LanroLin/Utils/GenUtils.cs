using Acr.UserDialogs;
using Xamarin.Forms;

namespace LanroLin.Utils
{
    public static class GenUtils
    {
        public static void ShowToast(string message)
        {
            ToastConfig toastConfig = new ToastConfig(message);
            toastConfig.SetDuration(1500);
            toastConfig.SetMessageTextColor(System.Drawing.Color.Black);
            toastConfig.SetBackgroundColor(Color.FromHex("#F2AB53"));
            UserDialogs.Instance.Toast(toastConfig);
        }
    }
}
