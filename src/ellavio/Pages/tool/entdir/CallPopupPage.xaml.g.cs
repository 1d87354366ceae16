using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.entdir {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallPopupPage : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        private string _Phone = string.Empty;
        
        private bool _IsCall = true;
        
        public CallPopupPage() {
            this.InitializeComponent();
            base.BindingContextChanged+=CallPopupPage_BindingContextChanged;
        }
        
        void CallPopupPage_BindingContextChanged(object sender, System.EventArgs e) {
            var phones = (string[])BindingContext;
            phone1.Text = phones[0];
            phone2.Text = phones[1];
            if(phones.Length == 3){
                Layout3.IsVisible = true;
                phone3.Text = phones[2];
            }
        }
        
        void OnPhone1Tapped(System.Object sender, System.EventArgs args) {
            _Phone = phone1.Text;
            Task.Run(CallPhone);
        }
        
        void OnPhone2Tapped(System.Object sender, System.EventArgs args) {
            _Phone = phone2.Text;
            Task.Run(CallPhone);
        }
        
        void OnPhone3Tapped(System.Object sender, System.EventArgs args) {
            _Phone = phone3.Text;
            Task.Run(CallPhone);
        }
        
        async System.Threading.Tasks.Task CallPhone(){
            if(_IsCall){
                _IsCall = false;
                Device.OpenUri(new System.Uri(string.Format("tel:{0}", _Phone)));
                this.Navigation.PopPopupAsync(true);
            }
            Task.Run(SetCallPhone);
        }
        
        async System.Threading.Tasks.Task SetCallPhone(){
            await Task.Delay(TimeSpan.FromSeconds(3));
            _IsCall = true;
        }
        
        void OnCancel(System.Object sender, System.EventArgs args) {
            Navigation.PopPopupAsync(true);
        }
    }
}
