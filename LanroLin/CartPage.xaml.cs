/*
 * Shows the shared cart list MainPage.Cart and lets the user edit or delete its products, filter
 * them by name, and send the cart to the server as an invoice. Each change to the cart is written
 * back to a file through SerializeList and shown in the send button, the total text and the tab
 * badge. Sending starts at SendInvoiceClick, which opens a NotesPopupPage for a logged-in user.
 * SendInvoice takes a note, checks connectivity and calls ExecuteSendInvoice, which builds one
 * Invoice per product and acts on the server's reply string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Badge.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using LanroLin.Model;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// Set before the single retry against a changed server address in ExecuteSendInvoice, so a
        /// second tunnel failure shows an alert instead of retrying again; nothing here clears it.
        /// </summary>
        bool isChecked;
        /// <summary>
        /// The note given to SendInvoice, kept so ExecuteSendInvoice can append it to every
        /// invoice's DeviceID.
        /// </summary>
        string note;
        /// <summary>
        /// OnAppearing runs on every visit, and this flag attaches the tap handler only once;
        /// without it each visit would add another handler and one tap would open several detail
        /// pages.
        /// </summary>
        bool itemTappedAttached;
        protected override void OnAppearing()
        {
            Title = "السلة";
            // Rebinding to the full cart replaces any filtered source left by
            // SearchBar_OnTextChanged.
            ProductsListView.ItemsSource = MainPage.Cart;
            if (!itemTappedAttached)
            {
                itemTappedAttached = true;
                ProductsListView.ItemTapped += async (sender, item) =>
                {
                    ((ListView)sender).SelectedItem = null;
                    Product p = (Product)item.Item;
                    // The index is taken before editing so the product returned by the details
                    // page can be put back into the same slot.
                    int index = MainPage.Cart.IndexOf(p);
                    var page = new ProductDetailsPage(p, page: null, isEdit: true);
                    await Navigation.PushAsync(page);
                    // returnTask completes when the details page is done, and that page is then
                    // popped. A null result means nothing was changed, so the cart is left as it
                    // was.
                    p = await page.returnTask.Task;
                    await Navigation.PopAsync();
                    if (p != null)
                    {
                        MainPage.Cart[index] = p;
                        SerializeList(MainPage.Cart);
                        ToastConfig config = new ToastConfig("تم تعديل الصنف");
                        config.SetDuration(1000);
                        config.SetMessageTextColor(System.Drawing.Color.Black);
                        config.SetBackgroundColor(Color.FromHex("#F2AB53"));
                        UserDialogs.Instance.Toast(config);
                    }
                };
            }
            // An empty or missing cart disables sending and shows the empty-cart image and title
            // instead of a total.
            if (MainPage.Cart == null || MainPage.Cart.Count == 0)
            {
                MySendButton.IsEnabled = false;
                CartImage.IsVisible = true;
                CartTitle.IsVisible = true;
            }
            else
            {
                CartImage.IsVisible = false;
                CartTitle.IsVisible = false;
                MySendButton.IsEnabled = true;
                TotalText.Text = CartTotalText();
            }
        }

        /// <summary>
        /// The cart's grand total, as shown under the list.
        /// </summary>
        static string CartTotalText()
        {
            // Each product's Total is text whose first space-separated token is a number. For
            // example, totals "10 X" and "2.5 X" give 12.5. A Total whose first token is not a
            // number makes float.Parse throw.
            float total = 0;
            foreach (Product p in MainPage.Cart)
            {
                var split = p.Total.Split(' ');
                total += float.Parse(split[0]);
            }
            return total.ToString() + " دينار";
        }
        public void SetBadgeText(string text)
        {
            TabBadge.SetBadgeText(this, text);
        }

        /// <summary>
        /// Holds the popup last opened by SendInvoiceClick. OnBackButtonPressed checks it to decide
        /// whether Back should close a popup.
        /// </summary>
        PopupPage popupView = new PopupPage();
        public CartPage()
        {
            InitializeComponent();
            // On iOS the search bar gets a larger top margin.
            if (Device.RuntimePlatform == Device.iOS)
                searchBar.Margin = new Thickness(10, 40, 10, 10);
        }

        void GoBack(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ProductsListView.BeginRefresh();
            string keyword = searchBar.Text;
            // Blank or whitespace-only text shows the whole cart. Any other text filters by a
            // case-insensitive substring match on Name.
            if (!keyword.Trim().Equals(""))
            {
                ProductsListView.ItemsSource = MainPage.Cart.Where(s => s.Name.ToLower().Contains(keyword.ToLower()));
            }
            else
            {
                ProductsListView.ItemsSource = MainPage.Cart;
            }
            ProductsListView.EndRefresh();
        }

        void DeleteProduct(System.Object sender, System.EventArgs e)
        {
            // The context menu item carries the product it was opened on in CommandParameter.
            var selectedProduct = (Product)((MenuItem)sender).CommandParameter;
            MainPage.Cart.Remove(selectedProduct);
            SerializeList(MainPage.Cart);
            if (MainPage.Cart.Count == 0)
            {
                MySendButton.IsEnabled = false;
                TotalText.Text = "0";
                // Once the last product is deleted, the app leaves the cart tab and goes to the
                // home tab.
                MainTabbedPage.Instance.ReturnHome();
            }
            else
            {
                TotalText.Text = CartTotalText();
            }
            MainTabbedPage.CartInstance.SetBadgeText(MainPage.Cart.Count.ToString());
        }

        void SerializeList(object list)
        {
            // ReferenceLoopHandling.Ignore skips properties that point back to an object already
            // being written, so such graphs serialize instead of throwing. The whole list then
            // replaces the saved cart file.
            var jsonStr = JsonConvert.SerializeObject(list,
                        Formatting.None,
                        new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
            DependencyService.Get<IFileService>().WriteUserFile(jsonStr, "Cart.txt");
        }

        public async Task SendInvoice(string note)
        {
            this.note = note;
            if (MainPage.Cart.Count > 0)
            {
                // The loading dialog is disposed at the end of the using block, so it closes after
                // whichever alert or send path runs.
                using (UserDialogs.Instance.Loading("جار ارسال الفاتورة....", null, null, true, MaskType.Gradient))
                {
                    await Task.Delay(100);
                    if (!await App.IsConnected())
                    {
                        await DisplayAlert("تنبيه", App.errorMessage, "ok");
                    }
                    else
                    {
                        await ExecuteSendInvoice();
                    }
                }
            }
            else
            {
                await DisplayAlert("تنبيه", "لا يوجد أصناف في السلة", "ok");
            }
        }
        async void SendInvoiceClick(object sender, EventArgs e)
        {
            // A null Username is treated as not logged in, so the user is sent to LoginPage
            // instead of the notes popup.
            if (App.user.Username == null)
            {
                ToastConfig config = new ToastConfig("يرجى تسجيل الدخول قبل الاستمرار");
                config.SetDuration(1500);
                config.SetMessageTextColor(System.Drawing.Color.Black);
                config.SetBackgroundColor(Color.FromHex("#F2AB53"));
                UserDialogs.Instance.Toast(config);
                await Navigation.PushAsync(new LoginPage());
            }
            else
            {
                popupView = new NotesPopupPage(this);
                await PopupNavigation.Instance.PushAsync(popupView, true);
            }
        }

        async Task ExecuteSendInvoice()
        {
            List<Invoice> invoices = new List<Invoice>();
            foreach (Product p in MainPage.Cart)
            {
                Invoice invoice = new Invoice();
                // DeviceID carries the username, the phone and the user's note rather than a
                // device identifier.
                invoice.DeviceID = App.user.Username + " " + App.user.Phone + " \n " + note;
                invoice.DeviceName = Xamarin.Essentials.DeviceInfo.Manufacturer + " " + Xamarin.Essentials.DeviceInfo.Name;
                invoice.Item_No = p.Item_No;
                invoice.ItemDetails_No = p.ItemDetails_No;
                // Each invoice in one send gets its own timestamp, taken as the loop reaches it.
                invoice.Time = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                invoice.QuantitySold = p.QuantitySold;
                invoice.ChargeValue = p.Charge_Value;
                invoices.Add(invoice);
            }
            var result = await new WebServices().SendInvoice(invoices);
            // A null reply is reported as a connection error and ends the send.
            if (result == null)
            {
                await DisplayAlert("تنبيه", "حدث خطأ أثناء الاتصال", "ok");
                return;
            }
            // The reply goes through two separate checks. This first one handles "Error:" and
            // "INVALID"; the one starting at the tunnel check runs afterwards on the same reply.
            if (result.Contains("Error:"))
            {
                await DisplayAlert("تنبيه", result, "ok");
            }
            else if (result == "INVALID")
            {
                await DisplayAlert("تنبيه", "بعض الأصناف نفذت كميتها قبل أن تتم عملية الارسال ،سيتم الأن حذفها من السلة", "ok");
                // The emptied cart is saved too, so the removed items do not come back after a
                // restart, and sending, the total and the badge follow it.
                MainPage.Cart.Clear();
                SerializeList(MainPage.Cart);
                MySendButton.IsEnabled = false;
                TotalText.Text = "0";
                MainTabbedPage.CartInstance.SetBadgeText(MainPage.Cart.Count.ToString());
            }
            // On a tunnel-not-found reply, the activity list is refreshed. If the first activity's
            // IP differs from the current server address, the address is switched and the whole
            // send runs again, at most once per isChecked.
            if (result.Contains("Tunnel") && result.Contains("not found"))
            {
                if (await new WebServices().UpdateActivities())
                {
                    if (WebServices.SERVER_ADDRESS != App.activityList[0]._IP)
                    {
                        WebServices.SERVER_ADDRESS = App.activityList[0]._IP;
                        if (!isChecked)
                        {
                            isChecked = true;
                            await ExecuteSendInvoice();
                            return;
                        }
                        await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                    }
                    else
                    {
                        await DisplayAlert("تنبيه", "المنظومة غير متصلة بالانترنت حاليا. \n حاول لاحقا", "ok");
                    }
                }
                else
                {
                    await DisplayAlert("خطأ", "حدث خطأ أثناء التحديث", "ok");
                }
            }
            else if (result.Contains("نسخة غير مرخصة"))
            {
                await DisplayAlert("غير مرخص", "هذه المنظومة غير مرخصة", "ok");
            }
            else if (result.Contains("UPDATE"))
            {
                await DisplayAlert("تنبيه", "يرجى تحديث منظومة المحاسب ٣ الخاصة بالنشاط قبل استخدام هذه الميزة", "ok");
            }
            else if (result == "Saved")
            {
                // Only an exact "Saved" reply clears the cart. It is then saved empty and the page
                // returns home with a zero badge.
                await DisplayAlert("تنبيه", "تم ارسال الفاتورة بنجاح", "ok");
                MainPage.Cart.Clear();
                SerializeList(MainPage.Cart);
                if (MainPage.Cart.Count == 0)
                {
                    MySendButton.IsEnabled = false;
                    TotalText.Text = "0";
                    MainTabbedPage.Instance.ReturnHome();
                }
                MainTabbedPage.CartInstance.SetBadgeText(MainPage.Cart.Count.ToString());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When a popup is open, Back closes it and consumes the press. Otherwise the default
            // back behaviour applies.
            if (popupView != null)
            {
                if (PopupNavigation.Instance.PopupStack.Count != 0)
                {
                    PopupNavigation.Instance.PopAsync(true);
                    popupView = null;
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }
    }
}
