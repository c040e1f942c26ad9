// Stand-in for the Xamarin.CommunityToolkit package (not served). The app only calls XCT.Init, whose
// work is to make the platform load this assembly; calling it is enough.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
