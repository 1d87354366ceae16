/*
 * Shows an upgrade popup with a version and notes, and opens the stored link in the device's
 * handler when the update button passes the click check. The close icon appears only when the
 * caller enables it, and back-button dismissal is allowed only in that case.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.Upgrade
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePrompt
    {
        string url = string.Empty;
        string updateClickString = "ellavio.Pages.Upgrade.updateClickString";
        bool isHotUpdate;
        public UpgradePrompt(string version, bool closeVisible, string vurl, bool ishot,string content)
        {
            InitializeComponent();
            if (closeVisible)
            {
                img_close.IsVisible = true;
            }
            lb_version.Text = version;
            lb_content.Text = content;
            this.url = vurl;
            this.isHotUpdate = ishot;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped.
            return false;
        }

        void OnCloseTap(object sender, EventArgs e)
        {
            PopupNavigation.PopAsync(true);
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification(updateClickString))
            {
                DoUpgrade(url, false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returns true, which blocks the back button, unless the close icon is shown.
            return !img_close.IsVisible;
        }

        public void DoUpgrade(string url,bool isHotUpdate)
        {
            // new Uri throws when url is null, empty or not absolute.
            Device.OpenUri(new Uri(url));
        }
    }
}
