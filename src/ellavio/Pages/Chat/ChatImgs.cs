/*
 * Full-screen black carousel for browsing chat images, fed by a CharImages binding context that
 * supplies the list and the starting index. Cells switch swiping on and off through a
 * MessagingCenter message. It is subscribed in the constructor and removed only in
 * CloseWindowAsync. For images that came from a chat, showChatTool offers to forward the current
 * image by opening Multiselect with an image ChatMessage.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using ellavio.Model.DB;
using ellavio.Model.Local;
using ellavio.Pages.Chat.ListCell;
using Xamarin.Forms;

namespace ellavio.Pages.Chat
{
    /// <summary>
    /// 查看聊天图片和头像的大图(BindingContext 为 CharImages): 点击关闭, 长按转发给朋友
    /// </summary>
    public class ChatImgs : ContentPage
    {
        public const string pageName = "ellavio.Pages.Chat.ChatImgs";

        CarouselViewControl carousel = new CarouselViewControl { ItemTemplate = new DataTemplate(typeof(BigImageCell)), ShowIndicators = false };
        CharImages images;

        public ChatImgs()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.Black;
            Content = carousel;
            MessagingCenter.Subscribe<BigImageCell, bool>(this, BigImageCell.SwipingEnabled, (sender, enabled) => carousel.IsSwipingEnabled = enabled);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            images = BindingContext as CharImages;
            // A null or differently typed context leaves the carousel empty and turns the forward
            // menu into a no-op.
            if (images == null)
            {
                return;
            }
            carousel.ItemsSource = images.imagelist;
            carousel.Position = images.index;
        }

        public async Task CloseWindowAsync()
        {
            MessagingCenter.Unsubscribe<BigImageCell, bool>(this, BigImageCell.SwipingEnabled);
            await Navigation.PopAsync();
        }

        public async void showChatTool()
        {
            if (images == null || !images.ischat)
            {
                return;
            }
            // Takes the image at the carousel's current position.
            var image = images.imagelist[carousel.Position];
            if (await UserDialogs.Instance.ActionSheetAsync(null, "取消", null, null, "发送给朋友") == "发送给朋友")
            {
                var page = new Multiselect();
                // Content packs the small and large image URLs into one comma-separated string.
                page.BindingContext = new ChatMessage { ContentType = ContentType.Chat_Image, Content = image.smailImage + "," + image.bigImage };
                await Navigation.PushAsync(page);
            }
        }
    }
}
