/*
 * Shows an image generated by the calculator. The page receives the image URL as its
 * BindingContext, downloads it into the cache directory, copies it to the photo album, then
 * displays the local file and shows a toast saying whether the save worked. The shared filepath
 * field carries that local path to the tap handler, which opens a preview page with it. The
 * constructor starts an analytics page session, and both exit paths end it.
 */
using System;
using System.Threading.Tasks;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Dynamic;

namespace ellavio.Pages.tool.calculate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateImageResult : ContentPage,IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.calculate.CreateImageResult";
       

        public IPageAnimation PageAnimation { get; }
        public CreateImageResult ()
		{
            // Pushing this page slides it in from the bottom at normal duration; the two animation
            // callbacks below do nothing.
            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Normal,
                Subtype = AnimationSubtype.FromBottom,
            };
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);

            BindingContextChanged += CreateImageResult_BindingContextChanged;

            // The image height is the screen height minus 150.
            resultimg.HeightRequest = ScreenUtility.GetHeightDPS() - 150;

            UmengAnalytics.PageStart("计算器图片生成结果页");
        }

        private void CreateImageResult_BindingContextChanged(object sender, EventArgs e)
        {
            // The cast throws if BindingContext is not a string; a null context skips the
            // download.
            var imageUrl = (string)BindingContext;

            if (imageUrl == null)
                return;

           // The task is not awaited, so this handler returns before the download finishes.
           DownLoadimg(imageUrl);

        }


        /// <summary>
        /// 下载图片
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        async Task DownLoadimg(string url)
        {
            // For example, "x/y/pic.png" gives "pic.png"; a URL with no slash is used whole, since
            // -1 + 1 is 0.
            var name = url.Substring(url.LastIndexOf("/") + 1); //获取图片名
          
            filepath = FileHelper.GetCacheDirectory() + "/" + name; //文件路径
            await FileDownLoadUtility.FileDownLoadAsync(url, filepath); //下载
            // The album result decides which toast appears and whether the image is shown;
            // filepath keeps the downloaded path either way.
            if (FileHelper.SaveToAlbum(filepath))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("保存成功");
                resultimg.Source = filepath;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("保存失败");    
            }

            // The remote image is removed whether or not saving succeeded.
            new OfferClient().RemoveImg(url);
        }





        /// <summary>
        /// Holds the local path of the last download. It is set in DownLoadimg and stays null until
        /// a download has begun.
        /// </summary>
        string filepath;
        /// <summary>
        /// 查看大图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void ViewBingImgTapped(object sender, EventArgs args)
        {
            var model = new ViewBigImage();
            model.urls.Add(filepath); //地址存储本地

            if (!PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.ToolPreviewImage"))//仿止页面短时多次开打
            {
                return;
            }
            var page = new ToolPreviewImage();
            page.BindingContext = model; //传递model
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void onBackTapped(object sender, EventArgs args)
        {
            // Both the back tap and the hardware back button end the analytics session opened in
            // the constructor.
            UmengAnalytics.PageEnd("计算器图片生成结果页");
            Navigation.PopAsync();
        }


        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("计算器图片生成结果页");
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
