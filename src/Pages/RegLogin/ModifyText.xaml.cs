/*
 * Lets the user edit one text value of an EasyUser that arrives as the page's BindingContext, then
 * hands the edited object back to the rest of the app. Setting the context fills the title,
 * placeholder and entry. Confirming validates the text, writes it into the same object, publishes
 * it through MessagingCenter and pops the page. The shared flag makes the first back or confirm
 * tap final, so a second tap cannot pop again.
 */
using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Model.local;
using Acr.UserDialogs;
namespace ellavio.Pages.RegLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyText : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.RegLogin.ModifyText";
        EasyUser euser;
        /// <summary>
        /// Set once a back or confirm tap starts popping, and never reset, so both handlers ignore
        /// later taps.
        /// </summary>
        bool flag;
        /// <summary>
        /// MessagingCenter key whose subscribers receive the edited EasyUser.
        /// </summary>
        public const string SaveNameAndCompanyShortComplated = "SaveNameAndCompanyShortComplated";
        public ModifyText()
        {
            PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Medium, Subtype = AnimationSubtype.FromBottom };
            InitializeComponent();
            BindingContextChanged += ModifyText_BindingContextChanged;
            flag = false;
            ControlUtility.TextClear(content, cclear, contentclear);
            UmengAnalytics.PageStart("注册信息文本信息修改页");
            NavigationPage.SetHasNavigationBar(this, false);
        }
        void ModifyText_BindingContextChanged(object sender, EventArgs e)
        {
            // Runs on each context change, and a context that is not an EasyUser makes this cast
            // throw.
            euser = (EasyUser)BindingContext;
            title.Text = "修改" + euser.title;
            content.Placeholder = "请输入" + euser.title;
            content.Text = euser.value;
        }

        void back_Tapped(object sender, EventArgs e)
        {
            if (flag) return;
            flag = true;
            UmengAnalytics.PageEnd("注册信息文本信息修改页");
            Navigation.PopAsync();
        }

        /// <summary>
        /// The hardware back button neither checks nor sets flag.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("注册信息文本信息修改页");
            return base.OnBackButtonPressed();
        }
        public IPageAnimation PageAnimation { get;  }

        void ok_Tapped(object sender, EventArgs e)
        {
            if (flag) return;
            // Whitespace-only input is rejected, but the saved value keeps its untrimmed text.
            if (string.IsNullOrEmpty(content.Text) || string.IsNullOrEmpty(content.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入" + euser.title);
                return;
            }
            // For example, 17 characters fail for "companyshort", while "name" allows 20 and other
            // fields have no limit here.
            if ("companyshort" == euser.name && content.Text.Length > 16)
            {
                UserDialogs.Instance.Toast(euser.title + "长度不能超过16个字");
                return;
            }
            if ("name" == euser.name && content.Text.Length > 20)
            {
                UserDialogs.Instance.Toast(euser.title + "长度不能超过20个字");
                return;
            }
            UmengAnalytics.PageEnd("注册信息文本信息修改页");
            flag = true;
            // Mutates the bound instance itself before sending, so the sender's object already
            // holds the new value.
            euser.value = content.Text;
            MessagingCenter.Send<ModifyText, EasyUser>(this, SaveNameAndCompanyShortComplated, euser);
            Navigation.PopAsync();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
