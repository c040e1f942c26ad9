// Stand-in for the Xam.Plugin.Connectivity package (not served): the phone's network state, which the
// phone (stubs/Phone) switches with its "network off|on" command.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public bool IsConnected { get; set; } = true;
    }
}
