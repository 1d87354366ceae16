/*
 * Two reachability states: no connection, or reachable over Wi-Fi.
 */
namespace ellavio.Model.Network
{
    /// <summary>
    /// 网络状态
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaWiFiNetwork
    }
}
