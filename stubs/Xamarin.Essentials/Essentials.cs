// Stand-in for the device part of Xamarin.Essentials (DeviceInfo, Sms). The served package throws for
// these off a phone; here the stand-in phone answers, and the SMS composer opens as an "sms:" link.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Manufacturer => "Stand-in phone";

        public static string Name => Environment.MachineName;
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            Recipient = recipient;
        }

        public string Body { get; set; }
        public string Recipient { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Device.OpenUri(new Uri("sms:" + message.Recipient + "?body=" + Uri.EscapeDataString(message.Body ?? "")));
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
