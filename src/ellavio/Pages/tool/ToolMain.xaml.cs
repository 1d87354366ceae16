/*
 * Tool-tab content in which each tap handler opens one tool page through OpenPage. OpenPage pushes
 * a page only when PageUtility.OpenPageVerification accepts that page's name. It pushes onto the
 * navigation of the page that PageUtility.FindPage finds from the tapped element, so no handler
 * holds a page reference. This lets ToolCell attach the static handlers as well. onOtherTapped and
 * onAgreementTapped are private, so they can be wired only inside this class.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using ellavio.Pages.tool.agreement;
using ellavio.Pages.tool.calculate;
using ellavio.Pages.tool.entdir;
using ellavio.Pages.tool.material;
using ellavio.Pages.tool.mulselect;
using ellavio.Pages.tool.quote;

namespace ellavio.Pages.tool
{
    /// <summary>
    /// 工具(主页第三个标签)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolMain : ContentView
    {
        public ToolMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 打开工具页面(防止短时多次打开)
        /// </summary>
        static void OpenPage(object sender, string pageName, Func<Page> page)
        {
            // The page arrives as a factory, so a refused tap constructs nothing; the factory runs
            // only after the check passes.
            if (PageUtility.OpenPageVerification(pageName))
            {
                // The sender must be an Element, as a tapped view is; the push is started and not
                // awaited.
                PageUtility.FindPage((Element)sender).Navigation.PushAsync(page());
            }
        }

        //建材计算器
        internal static void onJcTapped(object sender, EventArgs args)
        {
            OpenPage(sender, JcMain.pageName, () => new JcMain());
        }

        //型材 2 / 板材 3 / 管材 4
        void onOtherTapped(object sender, EventArgs args)
        {
            // The tapped view's ClassId string becomes the new page's BindingContext, e.g. a view
            // with ClassId "4" hands the page "4", and a view without one hands null.
            OpenPage(sender, OtherMulSelectPage.pageName, () => new OtherMulSelectPage { BindingContext = ((View)sender).ClassId });
        }

        //钢企名录
        internal static void onEntdirTapped(object sender, EventArgs args)
        {
            OpenPage(sender, EntdirMain.pageName, () => new EntdirMain());
        }

        //材质书(免责声明 → 钢厂 → 品名 → 规格)
        internal static void onMaterialTapped(object sender, EventArgs args)
        {
            OpenPage(sender, Statement.pageName, () => new Statement { BindingContext = 1 });
        }

        //报价单
        internal static void onQuoteTapped(object sender, EventArgs args)
        {
            OpenPage(sender, QuoteMain.pageName, () => new QuoteMain());
        }

        //合同
        void onAgreementTapped(object sender, EventArgs args)
        {
            OpenPage(sender, AgreeMantMain.pageName, () => new AgreeMantMain());
        }
    }
}
