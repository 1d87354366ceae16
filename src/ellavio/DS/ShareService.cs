/*
 * Implements IShare by passing the local path to DeviceHook.Ask in the same image position
 * Share.ShareImage uses.
 */
using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// IShare 实现: 交给设备的分享面板
    /// </summary>
    public class ShareService : IShare
    {
        public void ShareLocalImage(string path)
        {
            DeviceHook.Ask("share", null, null, null, path);
        }
    }
}
