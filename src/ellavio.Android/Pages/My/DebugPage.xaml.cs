/*
 * Code-behind for a page of test buttons and gestures, where each handler runs one action with
 * fixed inputs and the handlers share no state, so they can fire in any order. Actions include
 * passing a sample image URL, or a title, text, page URL and image URL, to the Share helper;
 * vibrating the device; printing gesture events to the console; and toasting a value from GetDPS.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebugPage : ContentPage
    {
        public DebugPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetTitleIcon(this, new FileImageSource { File = "icon.png" });
        }

        void shareImg_Clicked(object sender, EventArgs e)
        {
            Share.ShareImage("http://static.sample-site.example/image/2017/5/31/9/48/592e20e810f4e800080075fd.jpg");
        }

        void shareImgAndText_Clicked(object sender, EventArgs e)
        {
            
        }

        void shareImgUrl_Clicked(object sender, EventArgs e)
        {
            Share.ShareWeb("无论人在何处，背上行囊，心始终在路上| 钢铁人的一天","张三，示例市人，示例贸易公司业务员。24岁，一个年轻充满朝气的年纪，对于他来说，人生可以有很多种选择，而他的选择是不断学习，不断改变。不怕人生路短，怕的是一成不变，只有改变才会有惊喜，才能精彩。谈起自己的工作，他说：我不应该仅仅是一个业务员。","http://news.sample-site.example/html/2017/05/31/69180.html","http://static.sample-site.example/image/2017/5/31/9/48/592e20e810f4e800080075fd.jpg");
        }

        void chat_Clicked(object sender, EventArgs e)
        {
            // Calls the plugin's vibration with no argument, so its default duration applies.
            Plugin.Vibrate.CrossVibrate.Current.Vibration();
        }

        void ti_LongTouch(object sender, EventArgs e)
        {
            Console.WriteLine("form 长按");
        }

        void ti_Click(object sender, EventArgs e)
        {
            Console.WriteLine("form 点击");
        }

        void ti_DoubleClick(object sender, EventArgs e)
        {
            Console.WriteLine("form 双击");
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Console.WriteLine("手势Tap");
        }

        void dps_Clicked(object sender, EventArgs e)
        {
            // The GetDPS result is joined to a fixed prefix and shown as a short-lived toast
            // through the shared UserDialogs instance.
            Acr.UserDialogs.UserDialogs.Instance.Toast("dps:" + Logic.Utility.Toast.GetDPS());
        }
    }
}
