/*
 * Passes a phone number unchanged to DeviceHook with the dial command, so the device can start a
 * call to it.
 */
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 拨打电话
    /// </summary>
    public static class External
    {
        public static void openDial(string phone)
        {
            DeviceHook.Tell("dial", phone);
        }
    }
}
