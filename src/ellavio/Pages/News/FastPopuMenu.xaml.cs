/*
 * Long-press menu popup that dismisses itself on any tap. The two action rows also send their code
 * on SendTappedMenu. Cancel closes without sending, so listeners get nothing.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ellavio.Pages.News
{
    /// <summary>
    /// 快讯长按菜单: 0 分享, 1 复制
    /// </summary>
    public partial class FastPopuMenu : PopupPage
    {
        public const string SendTappedMenu = "SendTappedMenu";

        public FastPopuMenu()
        {
            InitializeComponent();
        }

        void Share_Tapped(object sender, EventArgs e)
        {
            // The pop is not awaited, so the message goes out while the popup is still closing.
            Navigation.PopPopupAsync();
            MessagingCenter.Send(this, SendTappedMenu, 0);
        }

        void Copy_Tapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
            MessagingCenter.Send(this, SendTappedMenu, 1);
        }

        void canel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }
    }
}
