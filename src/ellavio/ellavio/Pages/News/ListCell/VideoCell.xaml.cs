/*
 * Fills a news list cell from its bound item each time the binding context changes, sizing the
 * image from the screen width and showing the item's source and formatted time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using FFImageLoading.Forms;
using ellavio.Model.View;

namespace ellavio.Pages.News.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoCell : ViewCell
    {
        public VideoCell()
        {
            InitializeComponent();

            BindingContextChanged += VideoCell_BindingContextChanged;
        }

        void VideoCell_BindingContextChanged(object sender, EventArgs e)
        {
            var model = (NewsListItem)this.BindingContext;

            if (model != null)
            {
                // Height keeps a 213:90 width-to-height ratio over the screen width minus 20; a
                // width of 360 gives 340 * 90 / 213 ≈ 143.7.
                img.HeightRequest = (MainPage.ScreenWidth - 20d) * (90d / 213);
                source.Text = model.source;
                long time = model.retime;
                retime.Text = TimeUtility.GetSeparateDate((time * 1000));
            }
        }
    }
}
