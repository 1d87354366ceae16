/*
 * Button row that asks its hosting QuoteMain to build the quote image. It must sit inside a
 * QuoteMain, since the direct cast throws InvalidCastException on any other page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.quote.Cell
{
    /// <summary>
    /// 报价单列表最后一行(no == -1):生成图片按钮
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuoteViewButton : ViewCell
    {
        public QuoteViewButton()
        {
            InitializeComponent();
        }

        //生成报价单图片
        private void onCreateClicked(object sender, EventArgs args)
        {
            QuoteMain page = (QuoteMain)PageUtility.FindPage(this);
            page.CreateQuoteImaged();
        }
    }
}
