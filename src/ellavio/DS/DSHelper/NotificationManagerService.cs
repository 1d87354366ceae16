/*
 * Turns the message-based gallery picker into an awaitable task. ChooseImage replaces any existing
 * handlers for the two picker messages with handlers that complete a TaskCompletionSource. It then
 * opens the gallery and returns the task, which completes with the chosen paths, or with an empty
 * list on cancel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 选择图片: 打开相册 (MediaService.OpenGallery), 等待 "ImagesSelected" / "ImagesCanel" 的结果
    /// </summary>
    public static class NotificationManagerService
    {
        /// <summary>
        /// 最多选择 max 张图片, 返回图片路径 (取消时为空)
        /// </summary>
        public static Task<List<string>> ChooseImage(int max)
        {
            var result = new TaskCompletionSource<List<string>>();
            // 与各选图页面相同: 先移除原有的消息, 本次选择的结果只由这里接收
            MessagingCenter.Unsubscribe<Application, List<string>>(Application.Current, "ImagesSelected");
            MessagingCenter.Unsubscribe<Application>(Application.Current, "ImagesCanel");
            // TrySetResult ignores any result after the first, so a repeated message can't throw
            // once the task has completed.
            MessagingCenter.Subscribe<Application, List<string>>(Application.Current, "ImagesSelected", (sender, images) => result.TrySetResult(images));
            MessagingCenter.Subscribe<Application>(Application.Current, "ImagesCanel", sender => result.TrySetResult(new List<string>()));
            // The gallery is opened only after both subscriptions exist, because MediaService
            // sends its result before OpenGallery returns.
            MediaService.OpenGallery(max);
            return result.Task;
        }
    }
}
