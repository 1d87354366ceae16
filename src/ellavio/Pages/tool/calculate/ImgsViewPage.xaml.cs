/*
 * Popup that shows the image at a URL and offers two exits. Save pushes a CreateImageResult bound
 * to the same URL. Close has OfferClient.RemoveImg drop the image. Either way the popup is
 * dismissed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.calculate
{
    /// <summary>
    /// 累计图片弹窗:查看服务器生成的图片,保存后打开生成结果页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImgsViewPage : PopupPage
    {
        string url;

        public ImgsViewPage(string url)
        {
            InitializeComponent();
            this.url = url;
            resultimg.Source = url;
        }

        //保存图片
        void onSaveClicked(object sender, EventArgs args)
        {
            // The key is CreateImageResult's full type name; when it is refused, nothing is
            // pushed, but the popup still closes.
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.CreateImageResult"))
            {
                Navigation.PushAsync(new CreateImageResult { BindingContext = url });
            }
            Navigation.PopPopupAsync();
        }

        //关闭
        void onCloseClicked(object sender, EventArgs args)
        {
            new OfferClient().RemoveImg(url);
            Navigation.PopPopupAsync();
        }
    }
}
