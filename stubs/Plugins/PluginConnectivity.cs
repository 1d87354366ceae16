// Stand-in for Plugin.Connectivity (+ Abstractions): CrossConnectivity.Current.IsConnected (true unless
// a test or the device host sets it false) and the two enums the app compares against.
namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectivityStatus { NotConnected }

    public enum ConnectionType { None }
}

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
