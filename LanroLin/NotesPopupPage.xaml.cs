/*
 * Popup that collects an optional note and then sends the cart's invoice. On the button press it
 * closes itself and passes the trimmed note to CartPage.SendInvoice. It passes "/" instead when
 * the note is null or only whitespace.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace LanroLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesPopupPage : PopupPage
    {
        CartPage page;
        public NotesPopupPage()
        {
            InitializeComponent();
        }

        public NotesPopupPage(CartPage page)
        {
            InitializeComponent();
            // Keeps the cart page that Button_Clicked later calls SendInvoice on.
            this.page = page;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // For example, "  hi " is sent as "hi", while "   " or an untouched field is sent as
            // "/".
            if(NoteText.Text != null)
            {
                if(NoteText.Text.Trim() != "")
                {
                    // The popup is closed before SendInvoice is awaited, so it is already gone
                    // while the invoice is being sent.
                    await PopupNavigation.Instance.PopAsync(true);
                    await page.SendInvoice(NoteText.Text.Trim());
                }
                else
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    await page.SendInvoice("/");
                }
            }
            else
            {
                await PopupNavigation.Instance.PopAsync(true);
                await page.SendInvoice("/");
            }
          
        }
    }
}
