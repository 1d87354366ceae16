/*
 * Settings page that restores the voice and shock toggles from CacheUtility, writes each change
 * back, and shows the app version. Analytics page tracking starts in the constructor and ends on
 * each way out: the back tap, the hardware back button and logout. Clearing the cache asks for
 * confirmation, then stops audio, deletes saved audio files, invalidates the FFImageLoading disk
 * cache and resets local chat data, behind a loading indicator.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using Acr.UserDialogs;
using ellavio.Logic.Utility;
using ellavio.Model;
using FFImageLoading;
using FFImageLoading.Cache;
using ellavio.Logic;
using ellavio.DS.DSHelper;
using ellavio.Logic.Chat;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MySet : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MySet";

        /// <summary>
        /// Assigned once in the constructor as a short push animation that enters from the right.
        /// </summary>
        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// Set on the first back tap and never reset, so later taps cannot pop the page or end
        /// analytics a second time.
        /// </summary>
        bool flag;
        public MySet()
        {
            PushPageAnimation animation = new PushPageAnimation();
            animation.Duration = AnimationDuration.Short;
            animation.Subtype = AnimationSubtype.FromRight;
            PageAnimation = animation;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            flag = false;
            // A missing key falls back to voice off and shock on; a stored value that is not a
            // bool would make the cast throw.
            voice.IsToggled = CacheUtility.Get("ISVOICEKEY") != null ? (bool)CacheUtility.Get("ISVOICEKEY") : false;
            shock.IsToggled = CacheUtility.Get("ISSHOCKKEY") != null ? (bool)CacheUtility.Get("ISSHOCKKEY") : true;

            UmengAnalytics.PageStart("软件设置页");

            versionLable.Text = $"V{Config.VersionName} Build {Config.VersionCode}";
        }

        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag == true)
            {
                return;
            }

            flag = true;
            UmengAnalytics.PageEnd("软件设置页");
            Navigation.PopAsync();
        }

        /// <summary>
        /// The hardware back path does not set flag, so it is not guarded against repeats the way
        /// back_Tapped is.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("软件设置页");
            return base.OnBackButtonPressed();
        }

        private void voice_Toggled(object sender, ToggledEventArgs e)
        {
            // Stored immediately, so the next MySet instance reads this value in its constructor.
            CacheUtility.Add("ISVOICEKEY", voice.IsToggled);
        }

        private void shock_Toggled(object sender, ToggledEventArgs e)
        {
            CacheUtility.Add("ISSHOCKKEY", shock.IsToggled);
        }

        private async void exit_Clicked(object sender, EventArgs e)
        {
            // The exit is awaited before the logout message and the app-wide "Logout" broadcast
            // are sent, and only then is the page popped.
            await UserInfo.ExitAsync();

            Model.Massage.GM.Logout.Send();

            UmengAnalytics.PageEnd("软件设置页");
            MessagingCenter.Send<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "Logout");
            this.Navigation.PopAsync();
        }

        private void clear_Tapped(object sender, EventArgs e)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = "清除缓存",
                OkText = "确定",
                CancelText = "取消",
                OnAction = async (result) =>
                {
                    // Any exception from clearing is swallowed, so the loader is always hidden and
                    // "done" is shown even when a step failed.
                    if (result)
                    {
                        UserDialogs.Instance.ShowLoading("缓存清理中");
                        try
                        {
                            await ClearingAsync();
                        }
                        catch (Exception)
                        {
                        }
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("清除完成.");
                    }
                }
            });
        }

        private async System.Threading.Tasks.Task ClearingAsync()
        {
            AudioUtility.Stop();

            string directoryAudio = FileHelper.GetAudioDirectory();
            // Only top-level files are deleted; subdirectories are left in place.
            if (Directory.Exists(directoryAudio))
            {
                string[] array = Directory.GetFiles(directoryAudio);
                foreach (var item in array)
                {
                    // A failing delete throws out of ClearingAsync, which skips the image cache
                    // and chat reset below.
                    File.Delete(item);
                }
            }

            await ImageService.Instance.InvalidateCacheAsync(CacheType.Disk);

            await NewChatClient.ResetLocalData();
        }

        /// <summary>
        /// Empty handlers that IAnimationPage requires.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
