// Stand-in for the Xamarin.Forms.OpenWhatsApp package (not served): hands a WhatsApp chat link to the
// platform, which opens it.
using System;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static void Open(string number, string message)
        {
            Device.OpenUri(new Uri("whatsapp://send?phone=" + number + "&text=" + Uri.EscapeDataString(message ?? "")));
        }
    }
}
