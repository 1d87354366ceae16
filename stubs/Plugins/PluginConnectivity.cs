// Stand-in for Plugin.Connectivity: CrossConnectivity.Current.IsConnected (true unless a test or the
// device host sets it false).
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected { get; set; } = true;
    }
}
