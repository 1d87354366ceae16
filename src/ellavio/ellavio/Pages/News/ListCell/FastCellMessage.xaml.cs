/*
 * Shows a news message in a shared font size; a tap opens a detail page bound to the message text
 * on the navigation of the page hosting the cell.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Logic.Utility;
using ellavio.Logic.Converter;

namespace ellavio.Pages.News.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastCellMessage : ViewCell
    {
        public const string ShowPopMenu = "ShowPopMenu";

        public FastCellMessage()
        {
            InitializeComponent();
            // The font size is read once, when the cell is built.
            this.content.FontSize = NewsFast.Fontsize;
        }

        void OnTapped(object sender, EventArgs args)
        {
            var b = this.content.Text;

            if (PageUtility.OpenPageVerification("ellavio.Pages.News.FastMessegeDetailPage"))
            {
                var fastmessegedetailpage = new FastMessegeDetailPage();
                // The detail page's binding context is the plain message string, so its bindings
                // resolve against that text.
                fastmessegedetailpage.BindingContext = b;
                PageUtility.FindPage(this).Navigation.PushAsync(fastmessegedetailpage);
            }
        }
    }
}
