// Stand-in for the Xamarin.Forms.Localization package (not served): tells whether the phone's language
// is written right to left.
using System.Globalization;

namespace Xamarin.Forms
{
    public class Localization
    {
        public static Localization Current { get; } = new Localization();

        public bool IsRightToLeft => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
    }
}
