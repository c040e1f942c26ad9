/*
 * Shows a list of support contacts and lets the user reach each one by WhatsApp or SMS, using the
 * contact bound to the tapped row's button. Before opening WhatsApp, the number is rewritten into
 * the international +218 form. Errors raised while opening either app are shown to the user as an
 * alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanroLin.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OpenWhatsApp = Xamarin.Forms.OpenWhatsApp;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {

        public SupportPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each row's BindingContext comes from this list, and the button handlers below cast it
        /// back to Support.
        /// </summary>
        public SupportPage(List<Support> supports)
        {
            InitializeComponent();
            SupportListView.ItemsSource = supports;
            this.SupportListView.ItemTapped += (sender, item) =>
            {
                var listView = (ListView)sender;

                // Clearing the selection on each tap stops the row from staying highlighted.
                listView.SelectedItem = null;

            };
        }
        void SendByWhatsApp(object sender, EventArgs e)
        {
            try
            {
                Support support = (Support)((Button)sender).BindingContext;
                // App.ReplaceFirst swaps the 00218 prefix for +218, and the result is stored back
                // on the item. On a later tap the stored number contains +218, so it goes to the
                // final branch unchanged.
                if (support.Phone.Contains("00218"))
                {
                    support.Phone = App.ReplaceFirst(support.Phone,"00218","+218");
                    OpenWhatsApp.Chat.Open(support.Phone, "");
                    

                }
                else if (!support.Phone.Contains("+218"))
                {
                    // A local number with a leading zero, such as "0911234567", has that zero
                    // replaced by +218. An empty number makes ElementAt throw, and the catch below
                    // turns that into the WhatsApp alert.
                    if (support.Phone.ElementAt(0) == '0')
                    {
                        support.Phone = App.ReplaceFirst( support.Phone,"0","+218");
                        OpenWhatsApp.Chat.Open(support.Phone, "");

                    }
                    else
                    {
                        // Insert returns a new string, so the item keeps its number and the prefix
                        // is added again on each tap. A number that starts with 218 gets only the "+".
                        OpenWhatsApp.Chat.Open(support.Phone.Insert(0, support.Phone.StartsWith("218") ? "+" : "+218"), "");
                    }
                    
                }
                else
                {
                    // A number that already contains +218 is used as it stands.
                    OpenWhatsApp.Chat.Open(support.Phone, "");
                }
            }
            catch
            {
                // The alert is not awaited, because this handler is not async.
                DisplayAlert("تنبيه", "يرجى التأكد من وجود تطبيق واتساب على هاتفك", "ok");

            }

        }

        async void SendBySMS(object sender, EventArgs e)
        {
            Support support = (Support)((Button)sender).BindingContext;
            // Passing an empty body opens the composer with only the recipient filled in.
            await SendSMS("", support.Phone);
        }
        public async Task SendSMS(string messageText, string recipient)
        {
            try
            {
                var message = new SmsMessage(messageText, recipient);
                // An unsupported device gets its own message, and any other error shows the
                // exception's text.
                await Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                await DisplayAlert("خطأ", "هذه الميزة غير مدعومة على هذا الجهاز", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("خطأ", ex.Message, "OK");
            }
        }


    }
}
