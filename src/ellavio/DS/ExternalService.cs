/*
 * Implements IExternal by passing the text to DeviceHook with the clipboard command, so it can be
 * copied.
 */
using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// IExternal 实现: 复制到设备剪贴板
    /// </summary>
    public class ExternalService : IExternal
    {
        public void copy(string text)
        {
            DeviceHook.Tell("clipboard", text);
        }
    }
}
