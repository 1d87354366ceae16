/*
 * Shows a page where the user picks one of five quote image templates from a carousel, then sends
 * the cached quote data to the server to render an image and opens a preview. The constructor
 * fills the observable template list from a fixed JSON array, attaches the carousel's position
 * handler and reads the quote cache. Swiping the carousel or tapping one of the five labels keeps
 * exactly one label highlighted, at the carousel's position. The create tap writes the 1-based
 * template number into the cached quote before the server call. On success the page pushes a
 * preview with the returned data; otherwise it shows the error as a toast.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Network;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using ellavio.Model.View;

namespace ellavio.Pages.tool.quote
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Img_templet : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.quote.Img_templet";
        /// <summary>
        /// Bound as the carousel's ItemsSource, so its order decides which template sits at each
        /// carousel position.
        /// </summary>
        ObservableCollection<TuJi> list;
        OfferClient offerClient;
        /// <summary>
        /// Stays null until GetCacheData assigns it, and stays null if the tool cache returns null;
        /// the create tap then does nothing.
        /// </summary>
        QuoteDataCache quoteDataCache;
        ToolDataCache toolDataCache;

        public IPageAnimation PageAnimation { get; }

        public Img_templet()
        {
            list = new ObservableCollection<TuJi>();
            offerClient = new OfferClient();
            toolDataCache = new ToolDataCache();

            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            // Must run before any access to imagesListCarousel or the labels, which are created
            // from the XAML here.
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The source is set before Init fills the list; the collection is observable, so the
            // carousel picks up the items as they are added.
            imagesListCarousel.ItemsSource = list;
            Init();
            // Attached after Init, so the initial population does not run the highlighting code.
            imagesListCarousel.PropertyChanged += ImagesListCarousel_PropertyChanged;
            // The method contains no await, so its body runs to completion here and quoteDataCache
            // is set before any tap can occur.
            GetCacheData();
            UmengAnalytics.PageStart("报价单模板选择页");
        }

        private void ImagesListCarousel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Position matter; every other property notification from the carousel
            // is ignored.
            if (e.PropertyName == "Position")
            {
                // The five positions match the five templates, in the order htLabel, jkLabel,
                // zhgLabel, ywLabel, sdLabel. Any other position leaves the labels as they are.
                switch (imagesListCarousel.Position)
                {
                    case 0:
                        // The selected label gets RGB(75,193,210) and bold text. The other four
                        // are reset to white and normal weight, so only one label stays
                        // highlighted.
                        htLabel.TextColor = Color.FromRgb(75, 193, 210);
                        htLabel.FontAttributes = FontAttributes.Bold;
                        jkLabel.TextColor = Color.FromRgb(255, 255, 255);
                        jkLabel.FontAttributes = FontAttributes.None;
                        zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
                        zhgLabel.FontAttributes = FontAttributes.None;
                        ywLabel.TextColor = Color.FromRgb(255, 255, 255);
                        ywLabel.FontAttributes = FontAttributes.None;
                        sdLabel.TextColor = Color.FromRgb(255, 255, 255);
                        sdLabel.FontAttributes = FontAttributes.None;
                        break;
                    case 1:
                        htLabel.TextColor = Color.FromRgb(255, 255, 255);
                        htLabel.FontAttributes = FontAttributes.None;
                        jkLabel.TextColor = Color.FromRgb(75, 193, 210);
                        jkLabel.FontAttributes = FontAttributes.Bold;
                        zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
                        zhgLabel.FontAttributes = FontAttributes.None;
                        ywLabel.TextColor = Color.FromRgb(255, 255, 255);
                        ywLabel.FontAttributes = FontAttributes.None;
                        sdLabel.TextColor = Color.FromRgb(255, 255, 255);
                        sdLabel.FontAttributes = FontAttributes.None;
                        break;
                    case 2:
                        htLabel.TextColor = Color.FromRgb(255, 255, 255);
                        htLabel.FontAttributes = FontAttributes.None;
                        jkLabel.TextColor = Color.FromRgb(255, 255, 255);
                        jkLabel.FontAttributes = FontAttributes.None;
                        zhgLabel.TextColor = Color.FromRgb(75, 193, 210);
                        zhgLabel.FontAttributes = FontAttributes.Bold;
                        ywLabel.TextColor = Color.FromRgb(255, 255, 255);
                        ywLabel.FontAttributes = FontAttributes.None;
                        sdLabel.TextColor = Color.FromRgb(255, 255, 255);
                        sdLabel.FontAttributes = FontAttributes.None;
                        break;
                    case 3:
                        htLabel.TextColor = Color.FromRgb(255, 255, 255);
                        htLabel.FontAttributes = FontAttributes.None;
                        jkLabel.TextColor = Color.FromRgb(255, 255, 255);
                        jkLabel.FontAttributes = FontAttributes.None;
                        zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
                        zhgLabel.FontAttributes = FontAttributes.None;
                        ywLabel.TextColor = Color.FromRgb(75, 193, 210);
                        ywLabel.FontAttributes = FontAttributes.Bold;
                        sdLabel.TextColor = Color.FromRgb(255, 255, 255);
                        sdLabel.FontAttributes = FontAttributes.None;
                        break;
                    case 4:
                        htLabel.TextColor = Color.FromRgb(255, 255, 255);
                        htLabel.FontAttributes = FontAttributes.None;
                        jkLabel.TextColor = Color.FromRgb(255, 255, 255);
                        jkLabel.FontAttributes = FontAttributes.None;
                        zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
                        zhgLabel.FontAttributes = FontAttributes.None;
                        ywLabel.TextColor = Color.FromRgb(255, 255, 255);
                        ywLabel.FontAttributes = FontAttributes.None;
                        sdLabel.TextColor = Color.FromRgb(75, 193, 210);
                        sdLabel.FontAttributes = FontAttributes.Bold;
                        break;
                }
            }
        }

        async Task GetCacheData()
        {
            quoteDataCache = toolDataCache.GetQuote();
        }

        void onCreatePictureTapped(object sender, EventArgs args)
        {
            // With no cached quote there is nothing to send, so the tap is ignored silently.
            if (quoteDataCache == null)
            {
                return;
            }
            // Position is zero-based, while the templates are numbered from 1. For example,
            // position 2 stores "3", which matches desc '3' and tpbig3.png.
            quoteDataCache.img = (imagesListCarousel.Position + 1).ToString();
            // Not awaited, so the tap handler returns while the request and any navigation are
            // still in progress.
            LoadOfferImgNewed();
        }

        /// <summary>
        /// 按选中的模板生成报价单图片,打开预览
        /// </summary>
        async Task LoadOfferImgNewed()
        {
            // The whole cached quote, including the img value set just before, is serialized to
            // JSON as the request.
            ServerState state = await offerClient.LoadOfferImgNew(quoteDataCache.toJSON());
            // Status 1 is treated as success, and state.data is handed to the preview page.
            if (state.status == 1)
            {
                // The preview is pushed only when this check returns true for PreView's page name;
                // otherwise nothing visible happens.
                if (PageUtility.OpenPageVerification(PreView.pageName))
                {
                    await Navigation.PushAsync(new PreView(state.data));
                }
            }
            else
            {
                // Any status other than 1 shows the server's error text as a toast, and the user
                // stays on this page.
                Acr.UserDialogs.UserDialogs.Instance.Toast(state.error);
            }
        }

        void Init()
        {
			JArray jArray = new JArray();
			// Each entry pairs an image file with its 1-based template number. Json.NET accepts
			// the single-quoted form.
			jArray = JArray.Parse(@"[{'url':'tpbig1.png','desc':'1'},{'url':'tpbig2.png','desc':'2'},{'url':'tpbig3.png','desc':'3'},{'url':'tpbig4.png','desc':'4'},{'url':'tpbig5.png','desc':'5'}]");

            // Entries are appended in array order, so list index i holds tpbig(i+1).png, which
            // keeps carousel positions aligned with template numbers.
            foreach (JObject jObject in jArray)
            {
                TuJi tj = new TuJi();
                tj.url = jObject.Value<string>("url");
                tj.desc = jObject.Value<string>("desc");
                list.Add(tj);
            }
        }

        void onHTTapped(object sender, EventArgs args)
        {
            // Setting Position here can also fire the PropertyChanged handler, which applies the
            // same styling as the lines below, so the result is the same either way.
            imagesListCarousel.Position = 0;
            htLabel.TextColor = Color.FromRgb(75, 193, 210);
            htLabel.FontAttributes = FontAttributes.Bold;
            jkLabel.TextColor = Color.FromRgb(255, 255, 255);
            jkLabel.FontAttributes = FontAttributes.None;
            zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
            zhgLabel.FontAttributes = FontAttributes.None;
            ywLabel.TextColor = Color.FromRgb(255, 255, 255);
            ywLabel.FontAttributes = FontAttributes.None;
            sdLabel.TextColor = Color.FromRgb(255, 255, 255);
            sdLabel.FontAttributes = FontAttributes.None;
        }
        void onJKTapped(object sender, EventArgs args)
        {
            // Same pattern as onHTTapped, for position 1 and jkLabel.
            imagesListCarousel.Position = 1;
            htLabel.TextColor = Color.FromRgb(255, 255, 255);
            htLabel.FontAttributes = FontAttributes.None;
            jkLabel.TextColor = Color.FromRgb(75, 193, 210);
            jkLabel.FontAttributes = FontAttributes.Bold;
            zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
            zhgLabel.FontAttributes = FontAttributes.None;
            ywLabel.TextColor = Color.FromRgb(255, 255, 255);
            ywLabel.FontAttributes = FontAttributes.None;
            sdLabel.TextColor = Color.FromRgb(255, 255, 255);
            sdLabel.FontAttributes = FontAttributes.None;
        }
        void onZHGTapped(object sender, EventArgs args)
        {
            // Same pattern as onHTTapped, for position 2 and zhgLabel.
            imagesListCarousel.Position = 2;
            htLabel.TextColor = Color.FromRgb(255, 255, 255);
            htLabel.FontAttributes = FontAttributes.None;
            jkLabel.TextColor = Color.FromRgb(255, 255, 255);
            jkLabel.FontAttributes = FontAttributes.None;
            zhgLabel.TextColor = Color.FromRgb(75, 193, 210);
            zhgLabel.FontAttributes = FontAttributes.Bold;
            ywLabel.TextColor = Color.FromRgb(255, 255, 255);
            ywLabel.FontAttributes = FontAttributes.None;
            sdLabel.TextColor = Color.FromRgb(255, 255, 255);
            sdLabel.FontAttributes = FontAttributes.None;
        }
        void onYWTapped(object sender, EventArgs args)
        {
            // Same pattern as onHTTapped, for position 3 and ywLabel.
            imagesListCarousel.Position = 3;
            htLabel.TextColor = Color.FromRgb(255, 255, 255);
            htLabel.FontAttributes = FontAttributes.None;
            jkLabel.TextColor = Color.FromRgb(255, 255, 255);
            jkLabel.FontAttributes = FontAttributes.None;
            zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
            zhgLabel.FontAttributes = FontAttributes.None;
            ywLabel.TextColor = Color.FromRgb(75, 193, 210);
            ywLabel.FontAttributes = FontAttributes.Bold;
            sdLabel.TextColor = Color.FromRgb(255, 255, 255);
            sdLabel.FontAttributes = FontAttributes.None;
        }
        void onSDTapped(object sender, EventArgs args)
        {
            // Same pattern as onHTTapped, for position 4 and sdLabel.
            imagesListCarousel.Position = 4;
            htLabel.TextColor = Color.FromRgb(255, 255, 255);
            htLabel.FontAttributes = FontAttributes.None;
            jkLabel.TextColor = Color.FromRgb(255, 255, 255);
            jkLabel.FontAttributes = FontAttributes.None;
            zhgLabel.TextColor = Color.FromRgb(255, 255, 255);
            zhgLabel.FontAttributes = FontAttributes.None;
            ywLabel.TextColor = Color.FromRgb(255, 255, 255);
            ywLabel.FontAttributes = FontAttributes.None;
            sdLabel.TextColor = Color.FromRgb(75, 193, 210);
            sdLabel.FontAttributes = FontAttributes.Bold;
        }
        void onBackTapped(object sender, EventArgs args)
        {			
            // The key combines this page's name with "back", so the check is specific to this
            // button. Analytics end and the pop happen only when DelayOperate returns true.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                UmengAnalytics.PageEnd("报价单模板选择页");
                // Not awaited; the handler returns as soon as the pop has started.
                Navigation.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Covers the hardware back button, which does not go through onBackTapped, so the
            // analytics page session is ended on both paths before the default back behavior runs.
            UmengAnalytics.PageEnd("报价单模板选择页");
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Required by IAnimationPage; neither animation callback does any work on this page.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
