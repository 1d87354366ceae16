/*
 * Opens the device photo picker and turns its answer into a MessagingCenter message sent from
 * Application.Current. The answer is sent synchronously, so listeners must already be subscribed
 * when OpenGallery is called.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 相册多选: 结果以 MessagingCenter "ImagesSelected" / "ImagesCanel" 返回
    /// </summary>
    public static class MediaService
    {
        public static void OpenGallery(int max)
        {
            // 回答: 以 | 分隔的图片路径, 空为取消
            string answer = DeviceHook.Ask("pickphoto", "选择图片", max.ToString());
            // Blank entries are dropped and at most max paths are kept. For example,
            // "a.jpg||b.jpg|c.jpg" with max 2 gives [a.jpg, b.jpg]. A null answer becomes an empty
            // list and is reported as a cancel.
            List<string> paths = (answer ?? "").Split('|').Where(p => p.Trim().Length > 0).Take(max).ToList();
            if (paths.Count > 0)
                MessagingCenter.Send<Application, List<string>>(Application.Current, "ImagesSelected", paths);
            else
                MessagingCenter.Send<Application>(Application.Current, "ImagesCanel");
        }
    }
}
