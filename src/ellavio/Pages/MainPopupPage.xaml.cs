/*
 * Popup whose close button removes it from the popup navigation stack.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace ellavio.Pages
{
    /// <summary>
    /// 首次打开提示
    /// </summary>
    public partial class MainPopupPage : PopupPage
    {
        public MainPopupPage()
        {
            InitializeComponent();
        }

        void Close_Clicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
        }
    }
}
