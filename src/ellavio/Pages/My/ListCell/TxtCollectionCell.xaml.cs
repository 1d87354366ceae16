/*
 * Text favourite row. Its delete tap finds the hosting page through PageUtility.FindPage and asks
 * that page to delete the bound Collect item.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.My.ListCell
{
    /// <summary>
    /// 文字收藏
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TxtCollectionCell : ViewCell
    {
        public TxtCollectionCell()
        {
            InitializeComponent();
        }

        void OndelTapped(object sender, EventArgs e)
        {
            var data = (Model.Chat.Collect)BindingContext;
            if (data != null)
            {
                var page = PageUtility.FindPage(this);
                // The search page is checked first. Any other host is cast straight to
                // MyCollection, so the cell has to sit in one of those two pages.
                if (page is MyCollectionSearch)
                {
                    ((MyCollectionSearch)page).DelCollection(data);
                }
                else
                {
                    ((MyCollection)page).DelCollection(data);
                }
            }
        }
    }
}
