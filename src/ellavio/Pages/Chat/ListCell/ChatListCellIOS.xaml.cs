/*
 * Chat-list row that sets the avatar and the unread badge each time a ChatIndex is bound. The
 * avatar source comes from one converter in cached mode. A second converter's image serves as both
 * the loading and the error placeholder, so a failed load looks the same as one still in progress.
 */
using ellavio.Logic.Converter;
using ellavio.Model.DB;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 聊天列表行: 头像, 名称, 最后一条消息, 时间, 未读数(超过99显示99+)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatListCellIOS : Xamarin.Forms.ViewCell
    {
        public ChatListCellIOS()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var ci = BindingContext as ChatIndex;
            if (ci == null)
            {
                return;
            }
            var src = (ImageSource)new ChatMessageAvatarConverter().Convert(ci, null, ChatMessageAvatarConverter.Cached, null);
            var placeholder = (ImageSource)new ChatListAvatarImgConverter().Convert(ci, null, null, null);
            avatarImg.LoadingPlaceholder = placeholder;
            avatarImg.ErrorPlaceholder = placeholder;
            avatarImg.Source = src;
            // The badge is hidden at zero or below; 7 shows "7" and 150 shows "99+".
            numberBox.IsVisible = ci.Number > 0;
            number.Text = ci.Number > 99 ? "99+" : ci.Number.ToString();
        }
    }
}
