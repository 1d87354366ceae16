/*
 * Fills a carousel list cell from the HotCarouseModel bound to it and opens a detail page for the
 * shown item when tapped. Each binding change stamps every item with position text and an image
 * height, then gives the list to flip and sizes it. The tap handler reads the same stored model,
 * so taps do nothing until a non-empty list is bound.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using AsNum.XFControls;
using ellavio.Logic.Utility;

namespace ellavio.Pages.News.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselImageCell : ViewCell
    {
        /// <summary>
        /// Replaced on each binding context change; a context of another type makes the cast throw.
        /// </summary>
        ellavio.Model.View.HotCarouseModel model;

        public CarouselImageCell()
        {
            InitializeComponent();
            this.BindingContextChanged += CarouselImageCell_BindingContextChanged;
        }

        void CarouselImageCell_BindingContextChanged(object sender, EventArgs e)
        {
            model = (ellavio.Model.View.HotCarouseModel)this.BindingContext;
            if (model != null && model.list != null && model.list.Count > 0)
            {
                for (int i = 0; i < model.list.Count; i++)
                {
                    // Position text, for example the second of five items becomes "2/5".
                    model.list[i].source = (i + 1).ToString() + "/" + model.list.Count.ToString();
                    // Same height the carousel uses below; with ScreenWidth 380 this is (int)(360
                    // × 0.42253…) = 152.
                    model.list[i].likecount = (int)((MainPage.ScreenWidth - 20) * 0.4225352112676056);
                }

                flip.ItemsSource = model.list;

                // Item height plus 28, so 180 for a screen width of 380.
                flip.HeightRequest = (int)((MainPage.ScreenWidth - 20) * 0.4225352112676056) + 28;
            }
        }

        void OnFlipTapped(object sender, EventArgs e)
        {
            if (model != null && model.list != null && model.list.Count > 0)
            {
                // flip.Current is used directly as a list index, so it must lie within 0..Count-1.
                ellavio.Model.View.NewsListItem selectitem = model.list[flip.Current];

                // An isimg of 2 opens the image page; any other value opens the default page.
                if (selectitem.isimg == 2)
                {
                    if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.NewsImgs"))
                    {
                        ellavio.Pages.News.NewsPage.NewsImgs itempage = new NewsPage.NewsImgs();
                        ellavio.Model.View.NewsBindContentModel bindmodel = new Model.View.NewsBindContentModel();
                        bindmodel.item = selectitem;
                        itempage.BindingContext = bindmodel;
                        // Falls back to MainPage.ThisPage when no enclosing page is found; if both
                        // are null nothing is pushed.
                        Page nav = ellavio.Logic.Utility.PageUtility.FindPage(this);
                        if (nav == null)
                        {
                            nav = MainPage.ThisPage;
                        }
                        if (nav != null)
                        {
                            // Not awaited, so the handler returns before navigation finishes.
                            nav.Navigation.PushAsync(itempage);
                        }
                    }
                }
                else
                {
                    if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.DefaultPage"))
                    {
                        ellavio.Pages.News.NewsPage.DefaultPage itempage = new NewsPage.DefaultPage();
                        ellavio.Model.View.NewsBindContentModel bindmodel = new Model.View.NewsBindContentModel();
                        bindmodel.item = selectitem;
                        // Only the default page's model sets tid explicitly.
                        bindmodel.tid = 0;
                        itempage.BindingContext = bindmodel;
                        Page nav = ellavio.Logic.Utility.PageUtility.FindPage(this);
                        if (nav == null)
                        {
                            nav = MainPage.ThisPage;
                        }
                        if (nav != null)
                        {
                            nav.Navigation.PushAsync(itempage);
                        }
                    }
                }
            }
        }

    }
}
