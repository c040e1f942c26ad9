// Stand-in for the Xamarin.CommunityToolkit package (not served). The app only calls XCT.Init.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// The toolkit's Init only makes the platform project reference, and so load, this
        /// assembly; the call is all it takes.
        /// </summary>
        public static void Init()
        {
        }
    }
}
