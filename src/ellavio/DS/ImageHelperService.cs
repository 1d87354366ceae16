/*
 * Implements IImageHelper by asking the device for one photo path and opening that file for
 * reading. The task is already complete when it is returned.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// IImageHelper 实现: 从设备相册选一张图片
    /// </summary>
    public class ImageHelperService : IImageHelper
    {
        public Task<Stream> GetImageStreamAsync()
        {
            string path = DeviceHook.Ask("pickphoto", "选择图片", "1");
            // The opened stream belongs to the caller, who must dispose it. An empty answer, or a
            // path with no file behind it, gives null.
            Stream stream = string.IsNullOrEmpty(path) || !File.Exists(path) ? null : File.OpenRead(path);
            return Task.FromResult(stream);
        }
    }
}
