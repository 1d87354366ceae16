/*
 * Acts on a text string held in the BindingContext of a popup: it can forward the text as a chat
 * message, add it to collections through CollectClient, copy it through the platform IExternal
 * service, or just close. The BindingContextChanged handler keeps content in step with the
 * context, and every tap handler then pops this popup.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Api;
using ellavio.Model.DB;
using ellavio.Pages.Chat;
using ellavio.DS;

namespace ellavio.Pages.Dynamic
{
    /// <summary>
    /// 动态消息弹出窗
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPopupPage
    {
        private string content = "";

        public DynamicPopupPage()
        {
            InitializeComponent();
            this.BindingContextChanged += DynamicPopupPage_BindingContextChanged;
        }

        private void DynamicPopupPage_BindingContextChanged(object sender, EventArgs e)
        {
            // The cast requires the binding context to be a string or null; any other type throws
            // InvalidCastException.
            content = (string)BindingContext;
        }

        /// <summary>
        /// 转发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Share_Tapped(object sender, EventArgs e)
        {
            Multiselect multiselect = new Multiselect();
            var msg = new ChatMessage();
            msg.ContentType = ContentType.Chat_Text;
            msg.Content = content;

            // Multiselect receives a text ChatMessage as its binding context rather than the raw
            // string.
            multiselect.BindingContext = msg;
            // This pushes onto the main page's navigation stack and is not awaited, so the popup
            // closes while the push runs.
            Application.Current.MainPage.Navigation.PushAsync(multiselect);

            Navigation.PopPopupAsync();
        }
        /// <summary>
        /// 收藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Collection_Tapped(object sender, EventArgs e)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("type", "20");
            datas.Add("linkid", "");//信息ID
            datas.Add("name", content);//标题
            datas.Add("img", "");
            datas.Add("content", content);

            var client = new CollectClient();
            var res = await client.AddCollect(datas);
            // Only status 1 counts as success; any other status shows the server-supplied error
            // text.
            if (res.status == 1) UserDialogs.Instance.Toast("收藏成功", null);
            else UserDialogs.Instance.Toast(res.error, null);

            // The popup stays open until the collect request returns.
            Navigation.PopPopupAsync();
        }
        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Copy_Tapped(object sender, EventArgs e)
        {
            // DependencyService resolves the platform-specific IExternal implementation that does
            // the clipboard copy.
            var external = DependencyService.Get<IExternal>();
            external.copy(content);
            UserDialogs.Instance.Toast("内容已复制到粘贴版", null);
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }

    }
}
