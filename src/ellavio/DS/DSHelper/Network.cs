/*
 * Reports connectivity using the Connectivity plugin. Any connection is reported as
 * ReachableViaWiFiNetwork, whatever the link type, and no connection is reported as NotReachable.
 */
using ellavio.Model.Network;
using Plugin.Connectivity;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 网络状态
    /// </summary>
    public static class Network
    {
        public static NetworkStatus InternetConnectionStatus()
        {
            return CrossConnectivity.Current.IsConnected ? NetworkStatus.ReachableViaWiFiNetwork : NetworkStatus.NotReachable;
        }
    }
}
