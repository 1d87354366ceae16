/*
 * Shows a material image whose URL arrives as the page's binding context. Setting the context
 * triggers a download to the cache directory, a save to the photo album and display of the local
 * copy, followed by a MaterialClient.DelImg call with the URL. Tapping the image opens a preview
 * page on the cached file. Both back paths close the analytics page session opened in the
 * constructor.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.DS;
using ellavio.DS.DSHelper;
using Acr.UserDialogs;
using ellavio.Model;
using ellavio.Pages.tool.calculate;
using ellavio.Logic.Utility;
using FormsControls.Base;
using ellavio.Logic;
using ellavio.Logic.Tool;
using ellavio.Logic.Dynamic;
using ellavio.Model.Dynamic;

namespace ellavio.Pages.tool.material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Result : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.material.Result";
        private MaterialClient materialClient;
        /// <summary>
        /// Set from the binding context, which is expected to be a string URL; any other type makes
        /// the cast throw.
        /// </summary>
        private string url;
        /// <summary>
        /// Local cache path of the downloaded image; the preview tap relies on it being set by the
        /// download.
        /// </summary>
        private string filepath;

        public IPageAnimation PageAnimation { get; }


        public Result()
        {
            materialClient = new MaterialClient();
            this.PageAnimation = new PushPageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // All work starts when BindingContext is assigned, not at construction.
            this.BindingContextChanged += Result_BindingContextChanged;
            UmengAnalytics.PageStart("材质书图片输出结果页");
        }

        private void Result_BindingContextChanged(object sender, EventArgs e)
        {
            url=(string)this.BindingContext;
            DownLoadimg(url);
        }

        private async Task DownLoadimg(string url)
        {
            // Keeps the text after the last slash, e.g. "a/b/c.png" gives "c.png"; with no slash,
            // -1 + 1 = 0 keeps the whole URL.
            string name = url.Substring(url.LastIndexOf("/")+1);
            filepath = FileHelper.GetCacheDirectory() + "/" + name;
            await FileDownLoadUtility.FileDownLoadAsync(url, filepath);
            if (FileHelper.SaveToAlbum(filepath))
            {
                UserDialogs.Instance.Toast("保存成功");
                resultimg.Source = filepath;
            }
            else
            {
                UserDialogs.Instance.Toast("保存失败");
            }
            // Runs whether or not the album save succeeded.
            materialClient.DelImg(url);
        }

        private void ViewBingImgTapped(object sender, EventArgs args)
        {
            ViewBigImage viewBigImage = new ViewBigImage();
            viewBigImage.urls.Add(filepath);
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.ToolPreviewImage"))
            {
                var page = new ToolPreviewImage();
                page.BindingContext = viewBigImage;
                Navigation.PushAsync(page);
            }
        }

        private void onBackTapped(object sender, EventArgs args)
        {
            // Back navigation proceeds only when DelayOperate returns true for this page-specific
            // key with 1000.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                UmengAnalytics.PageEnd("材质书图片输出结果页");
                Navigation.PopAsync(true);
            }

        }
        /// <summary>
        /// The hardware back button also records the page end, so both exits match the PageStart
        /// call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("材质书图片输出结果页");
            return base.OnBackButtonPressed();
        }
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
