/*
 * Shows a full-screen carousel of images from the URLs in the page's binding context. The page
 * slides in from the bottom and records analytics page start and end events. The constructor binds
 * the carousel to an observable list. Setting the binding context then rebuilds that list with one
 * TuJi per URL. Both the back tap and the hardware back button end the analytics page event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using ellavio.Model.View;
using ellavio.Model.Dynamic;
using ellavio.Pages.Dynamic;
using FormsControls.Base;
using ellavio.DS.DSHelper;


namespace ellavio.Pages.tool.calculate
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolPreviewImage : ContentPage, IAnimationPage
    {

        public const string pageName = "ellavio.Pages.tool.calculate.ToolPreviewImage";
        /// <summary>
        /// The carousel's item source; because it is observable, Clear and Add in Loadimgs refresh
        /// the carousel without reassigning ItemsSource.
        /// </summary>
        ObservableCollection<TuJi> list = new ObservableCollection<TuJi>();

        public IPageAnimation PageAnimation { get; } =
            new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };

        public ToolPreviewImage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            imagesListCarousel.ItemsSource = list;

            imagesListCarousel.ItemTemplate = new DataTemplate(typeof(PreviewImageCell));


            // Images load only when BindingContext changes, so the caller must set it after
            // constructing the page.
            this.BindingContextChanged += PreViewImage_BindingContextChanged;

            UmengAnalytics.PageStart("工具材质书报价单查看大图页");
        }

        private void PreViewImage_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                // A direct cast, so any context other than ViewBigImage throws
                // InvalidCastException.
                ViewBigImage vbm = (ViewBigImage)BindingContext;
                Loadimgs(vbm);
            }

        }

        private void Loadimgs(ViewBigImage vbm)
        {
            // Clearing first makes a new context replace the images rather than append to them. A
            // null or empty URL list leaves the carousel empty.
            list.Clear();
            if (vbm != null && vbm.urls != null && vbm.urls.Count > 0)
            {
                for (int i = 0; i < vbm.urls.Count; i++)
                {
                    TuJi tujiInfo = new TuJi();
                    tujiInfo.url = vbm.urls[i];
                    list.Add(tujiInfo);
                }
            }
        }

        public void OnBackTapped(object sender, EventArgs args)
        {
            // Ends the same page event that the constructor started.
            UmengAnalytics.PageEnd("工具材质书报价单查看大图页");

            this.Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button ends the event here and then leaves navigation to the base
            // handler.
            UmengAnalytics.PageEnd("工具材质书报价单查看大图页");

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
