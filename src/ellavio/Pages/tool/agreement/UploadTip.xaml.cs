/*
 * Success page that, on OK, removes the pages above the AgreeMantMain list and pops itself.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.agreement
{
    /// <summary>
    /// 合同模板上传成功提示，确定后回到合同模板列表
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadTip : ContentPage
    {
        public UploadTip()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void OnOkClicked(object sender, EventArgs args)
        {
            // Example: for the stack Root, AgreeMantMain, AgreeStatement, UploadImg, UploadTip,
            // this removes UploadImg and AgreeStatement. ToList copies them first, since
            // RemovePage changes NavigationStack. With no AgreeMantMain in the stack, every page
            // below this one is taken.
            foreach (Page page in Navigation.NavigationStack.Reverse().Skip(1).TakeWhile(p => !(p is AgreeMantMain)).ToList())
            {
                Navigation.RemovePage(page);
            }
            Navigation.PopAsync();
        }
    }
}
