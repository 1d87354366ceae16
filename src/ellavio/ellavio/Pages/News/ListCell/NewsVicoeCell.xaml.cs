/*
 * Fills the cell's title, play-count and time labels from a NewsListItem each time its binding
 * context changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.News.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsVicoeCell : ViewCell
    {
        public NewsVicoeCell()
        {
            InitializeComponent();
            this.BindingContextChanged += NewsVicoeCell_BindingContextChanged;
        }

        void NewsVicoeCell_BindingContextChanged(object sender, System.EventArgs e)
        {
            // The direct cast throws if the context is another type; a null context leaves the
            // labels as they were.
            var Data = (Model.View.NewsListItem)this.BindingContext;
            if (Data == null)
                return;
            Title.Text = Data.title;
            Playcount.Text = RandomreadConverter(Data.randomread) + " 次播放";
            Retime.Text = TimeConverter(Data.retime);
        }
        string TimeConverter(int value)
        {
            long lTime = (long)value;
            // Seconds become 100-ns ticks offset from 1970-01-01, so 0 gives midnight that day;
            // widening to long first avoids int overflow.
            var time = new DateTime(lTime * 10000000 + 621355968000000000);
            return TimeZone.CurrentTimeZone.ToLocalTime(time).ToString("MM-dd HH:mm");
        }
        string RandomreadConverter(int randomread)
        {
            if (randomread < 10000)
            {
                return randomread.ToString();
            }
            else
            {
                // Integer division truncates, so 123456 gives "12万+".
                return (randomread / 10000) + "万+";
            }
        }
    }
}
