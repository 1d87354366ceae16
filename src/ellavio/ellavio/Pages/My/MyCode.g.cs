namespace ellavio.Pages.My {
    using ellavio.Logic.Api;
    using System.Collections.Generic;
    using Acr.UserDialogs;
    using System;
    using Newtonsoft.Json;
    using FormsControls.Base;
    using System.Net.Http;
    using ellavio.Model.Server;
    using ellavio.Model.local;
    using System.IO;
    using System.Threading.Tasks;
    using ellavio.Logic.Utility;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MyCode : Xamarin.Forms.ContentPage, IAnimationPage {
        
        string mobile;
        
        bool isreg;
        
        public const string pageName = "ellavio.Pages.My.MyCode";
        
        bool flag;
        
        public IPageAnimation PageAnimation {
            get;
        }
        
        public MyCode() {
            var pushpageanimation = new PushPageAnimation();
            pushpageanimation.Duration = FormsControls.Base.AnimationDuration.Medium; pushpageanimation.Subtype = FormsControls.Base.AnimationSubtype.FromBottom;
            this.PageAnimation = pushpageanimation;
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this,false);
            MessagingCenter.Subscribe<LoginRegClient,Stream>(this,"GetImgCodeComplated",GetImgCodeed);
            MessagingCenter.Subscribe<LoginRegClient, ServerState>(this, "GetCodeComplated", GetCodeed);
            this.BindingContextChanged+=MyCode_BindingContextChanged;
            flag=false;
            ControlUtility.TextClear(this.tcode, this.cclear, this.codeclear);
            DS.DSHelper.UmengAnalytics.PageStart("图片验证码");
        }
        
        private void MyCode_BindingContextChanged(object sender, System.EventArgs e) {
            EasyUser item=(EasyUser)this.BindingContext;
            this.mobile=item.value;
            this.isreg=item.ischeck;
        }
        
        private void GetCodeed(LoginRegClient arg1, ServerState arg2) {
            if(arg2.status==1){
                DS.DSHelper.UmengAnalytics.PageEnd("图片验证码");
                this.CancelListening();
                this.Navigation.PopAsync();
            }
        }
        
        private void GetImgCodeed(LoginRegClient arg1, Stream arg2) {
            if(arg2!=null){
                this.codeimg.Source=ImageSource.FromStream(()=>arg2);
            }
            else{
                UserDialogs.Instance.Toast("图片验证码获取失败");
            }
        }
        
        private void code_Tapped(object sender, System.EventArgs e) {
            GetCodeAsync();
        }
        
        private async Task GetCodeAsync() {
            LoginRegClient client=new LoginRegClient();
            client.GetImgCode(this.mobile);
        }
        
        private void ok_Tapped(object sender, System.EventArgs e) {
            if(string.IsNullOrEmpty(this.tcode.Text)||string.IsNullOrEmpty(this.tcode.Text.Trim())){
                UserDialogs.Instance.Toast("请输入图片上的验证码");
                return;
            }
            LoginRegClient client=new LoginRegClient();
            Dictionary<string,string> data=new Dictionary<string, string>();
            data.Add("mobile", this.mobile);
            data.Add("imgcode",this.tcode.Text.Trim());
            if(!this.isreg){
                data.Add("include", "1");
            }
            UserDialogs.Instance.ShowLoading("获取短信验证码");
            Device.StartTimer(TimeSpan.FromSeconds(3),()=>{
                UserDialogs.Instance.HideLoading();
                return false;
            });
            client.GetCode(data);
        }
        
        private void canel_Tapped(object sender, System.EventArgs e) {
            if(flag){
                return;
            }
            flag=true;
            DS.DSHelper.UmengAnalytics.PageEnd("图片验证码");
            this.CancelListening();
            this.Navigation.PopAsync();
        }
        
        protected override bool OnBackButtonPressed() {
            DS.DSHelper.UmengAnalytics.PageEnd("图片验证码");
            this.CancelListening();
            return base.OnBackButtonPressed();
        }
        
        private void CancelListening() {
            MessagingCenter.Unsubscribe<LoginRegClient,Stream>(this,"GetImgCodeComplated");
            MessagingCenter.Unsubscribe<LoginRegClient, ServerState>(this, "GetCodeComplated");
        }
        
        public void OnAnimationStarted(bool isPopAnimation) {
        }
        
        public void OnAnimationFinished(bool isPopAnimation) {
        }
    }
}
