/*
 * Explanation page whose button pushes UploadImg over it when OpenPageVerification accepts
 * UploadImg's name, and whose back tap pops it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.agreement
{
    /// <summary>
    /// 电子合同说明（还没有合同模板时，添加前先同意）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreeStatement : ContentPage
    {
        public const string pageName = "ellavio.Pages.tool.agreement.AgreeStatement";

        public AgreeStatement()
        {
            InitializeComponent();
            // With the bar hidden, onBackTapped's control is the only on-page way back; this page
            // stays under UploadImg until UploadTip clears it.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void AgreementClick(object sender, EventArgs args)
        {
            if (PageUtility.OpenPageVerification(UploadImg.pageName))
            {
                Navigation.PushAsync(new UploadImg());
            }
        }

        void onBackTapped(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }
    }
}
