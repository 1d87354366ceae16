/*
 * A full-screen carousel page that shows the image URLs supplied through its binding context and
 * keeps an "n/total" label in step with the visible image. Setting a ViewBigImage as binding
 * context fills the list shown by the carousel. Each carousel Position change then refreshes the
 * label. A "ShowPopMenu" message from an ImageContent item reveals the div menu. Its handlers read
 * the current image by carousel Position and upload it and open a chat Multiselect page, open
 * DynamicPublish with its path, or close the menu. Analytics tracking for the page starts in the
 * constructor and ends on either back path.
 */
namespace ellavio.Pages.tool.agreement {
    
    
    /// <summary>
    /// PreViewBigImage
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PreViewBigImage : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
        
        public const string pageName = "ellavio.Pages.tool.agreement.PreViewBigImage";
        
        /// <summary>
        /// Backs the carousel ItemsSource and is only ever appended to, so every non-null
        /// binding-context change adds its URLs after any already present.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ellavio.Model.View.TuJi> list;

        public FormsControls.Base.IPageAnimation PageAnimation { get; }
        
        public PreViewBigImage() {

            this.list = new System.Collections.ObjectModel.ObservableCollection<ellavio.Model.View.TuJi>();

            FormsControls.Base.PushPageAnimation pushPageAnimation = new FormsControls.Base.PushPageAnimation();

            pushPageAnimation.Duration = FormsControls.Base.AnimationDuration.Medium;
            pushPageAnimation.Subtype = FormsControls.Base.AnimationSubtype.FromBottom;

            // PageAnimation has no setter, so the constructor is the only place it can be
            // assigned; here it is a medium-length push from the bottom.
            this.PageAnimation = pushPageAnimation;

            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // The carousel holds this same collection instance, so items added later in Loadimgs
            // show up without setting ItemsSource again.
            imagesListCarousel.ItemsSource = list;
            imagesListCarousel.ItemTemplate =new Xamarin.Forms.DataTemplate(typeof(ellavio.Pages.News.NewsPage.ImageContent));
            imagesListCarousel.PropertyChanged += ImagesListCarousel_PropertyChanged;
            BindingContextChanged += PreViewBigImage_BindingContextChanged;
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("电子合同查看大图页");
            // The subscriber is this page, so any ImageContent that sends "ShowPopMenu" opens the
            // menu here.
            Xamarin.Forms.MessagingCenter.Subscribe<ellavio.Pages.News.NewsPage.ImageContent>(this, "ShowPopMenu",ShowMenu);
        }

        private void ShowMenu(ellavio.Pages.News.NewsPage.ImageContent obj)
        {
            div.IsVisible = true;
        }

        private void canel_Tapped(object sender, System.EventArgs e)
        {
            div.IsVisible = false;
        }

        private void Contacts_Tapped(object sender, System.EventArgs e)
        {
            div.IsVisible = false;
            // Position indexes list directly because Loadimgs adds one TuJi per URL in URL order.
            var pos = imagesListCarousel.Position;
            string imgPath = list[pos].url;
            Uploadimage(imgPath);
        }

        private  async System.Threading.Tasks.Task Uploadimage(string path)
        {
            //上传至后台
            var result = await ellavio.Logic.Utility.FileUpLoadUtility.FileUpLoad(path, " ywg_chat");
            if (result.state)
            {
                // The uploaded filePath comes back comma-separated, and its first two parts are
                // joined again as the chat message content.
                var str = result.filePath.Split(',');
                // The Multiselect page is pushed only when OpenPageVerification returns true for
                // its name; otherwise the upload result goes unused.
                if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Chat.Multiselect"))
                {
                    ellavio.Pages.Chat.Multiselect multiselect = new ellavio.Pages.Chat.Multiselect();
                    ellavio.Model.DB.ChatMessage chatMessage = new ellavio.Model.DB.ChatMessage();
                    chatMessage.ContentType = ellavio.Model.DB.ContentType.Chat_Image;
                    chatMessage.Content = str[0] + "," + str[1];
                    multiselect.BindingContext = chatMessage;
                    this.Navigation.PushAsync(multiselect);
                }
            }
            else
            {
                // On a failed upload, the message from the upload result is shown as a toast and
                // no page opens.
                Acr.UserDialogs.UserDialogs.Instance.Toast(result.mess);
                return;
            }
        }

        private void dynamic_Tapped(object sender, System.EventArgs e)
        {
            if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicPublish"))
            {
                var pos = imagesListCarousel.Position;
                string path = list[pos].url;
                ellavio.Pages.Dynamic.DynamicPublish publishPage = new ellavio.Pages.Dynamic.DynamicPublish();
                publishPage.BindingContext = path;
                Navigation.PushAsync(publishPage);
                div.IsVisible = false;
            }
        }

        private void PreViewBigImage_BindingContextChanged(object sender, System.EventArgs e)
        {
            if(BindingContext!=null)
            {
                // A binding context of any other non-null type throws InvalidCastException here.
                ellavio.Model.Dynamic.ViewBigImage vbm = (ellavio.Model.Dynamic.ViewBigImage)BindingContext;
                Loadimgs(vbm);
            }
        }

        private void Loadimgs(ellavio.Model.Dynamic.ViewBigImage vbm)
        {
            // For example, three URLs with position 1 give TuJi positions 0, 1 and 2, put the
            // carousel on the second image and set the label to "2/3".
            for (int i = 0; i < vbm.urls.Count; i++)
            {
                ellavio.Model.View.TuJi tj = new ellavio.Model.View.TuJi();
                tj.position = i;
                tj.url = vbm.urls[i];
                list.Add(tj);
            }
            imagesListCarousel.Position = vbm.position;
            indexLabel.Text = (vbm.position+1)+"/"+ list.Count;
        }

        private void ImagesListCarousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Position")
            {
                DisplayNumText();
            }
        }


        private void DisplayNumText()
        {
            var position = imagesListCarousel.Position;
            // A negative Position has no image behind it, so the label keeps its previous text.
            if (position < 0) return;
            indexLabel.Text = (position+1) + "/" + list.Count;
        }
        
        
        private async void OnShareTapped(object sender, System.EventArgs args)
        {
            // The share runs only when DelayOperate, keyed by pageName with 1000 ms, returns true,
            // which throttles repeated taps.
            if (ellavio.Logic.Utility.PageUtility.DelayOperate(pageName, 1000L))
            {
                var pos = imagesListCarousel.Position;
                string path= list[pos].url;
               
                Xamarin.Forms.DependencyService.Get<ellavio.DS.IShare>().ShareLocalImage(path);
            }
        }
        
        private void OnBackTapped(object sender, System.EventArgs args)
        {
            // Ends the analytics page begun in the constructor, as OnBackButtonPressed does for
            // the hardware back button.
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("电子合同查看大图页");
            Navigation.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("电子合同查看大图页");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Both animation callbacks are required by IAnimationPage and do nothing for this page.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
