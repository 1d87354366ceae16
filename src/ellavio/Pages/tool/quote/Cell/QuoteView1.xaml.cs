/*
 * Shows a Quotedata item in a list cell, shortening its standard text when it measures over 12,
 * and sends a tapped delete control's ClassId to the enclosing QuoteMain page's DelItem.
 */
using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Model.Tool;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.quote.Cell
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class QuoteView1 : ViewCell
	{
        public const String DelQuote = "DelQuote";

		public QuoteView1 ()
		{
			InitializeComponent ();
            // The label is set here rather than by binding, so it refreshes each time the cell
            // gets a new item.
            BindingContextChanged += QuoteView1_BindingContextChanged;
        }


        private void QuoteView1_BindingContextChanged(object sender, EventArgs e)
        {
            Quotedata data = (Quotedata)this.BindingContext;
            if (data != null)
            {
                this.standerLabel.Text = GetRealLenght(data.standard) > 12 ?
                   FontUtility.CutSubstring(data.standard, 12) + "..." : data.standard;
      
            }
        }


        private int GetRealLenght(String str)
        {
            int len = 0;
            if (str == null)
                return len;
            foreach(byte chr in Encoding.Unicode.GetBytes(str))
            {
                // Counts nonzero bytes of the UTF-16 form, so "ab" (61 00 62 00) gives 2 and 报 (A5
                // 62) gives 2.
                if (chr > 0)
                    len++;
            }
            return len;
        }


        //删除报价项
        private void onDelItemTapped(object sender, EventArgs args)
        {
            StackLayout stack = sender as StackLayout;
            QuoteMain page = (QuoteMain)PageUtility.FindPage(this);
            // The sender's ClassId names which quote item the page removes.
            page.DelItem(stack.ClassId);
        }
    }
}
