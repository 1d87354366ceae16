/*
 * Forwards the network status query to the DS layer unchanged, giving logic code one entry point
 * for it.
 */
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Model;

namespace ellavio.Logic.Utility
{
    public class NetworkUtility
    {
	    /// <summary>
	    /// 网络状态
	    /// </summary>
        public static Model.Network.NetworkStatus InternetConnectionStatus()
        {
            return DSHelper.Network.InternetConnectionStatus();
        }

    }

}
