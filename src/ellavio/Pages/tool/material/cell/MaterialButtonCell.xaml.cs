/*
 * Button row that hands its click to the page it sits in: FindPage locates that page, and only a
 * MaterialPage gets CreateTextureimgClicked called, so elsewhere the click does nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.material.cell
{
    /// <summary>
    /// 材质书填写列表的最后一行（Material.id == -1）：生成材质书
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialButtonCell : ViewCell
    {
        public MaterialButtonCell()
        {
            InitializeComponent();
        }

        void OnCreateClicked(object sender, EventArgs args)
        {
            MaterialPage page = PageUtility.FindPage(this) as MaterialPage;
            if (page != null)
                page.CreateTextureimgClicked();
        }
    }
}
