/*
 * A profile page that shows the cached user's fields (avatar, mobile, name, sex, company names,
 * steel mills, product names, address, phone) and opens an editor page when one is tapped. The
 * constructor subscribes to two MessagingCenter keys from UserClient. UpdateUsersed redraws the
 * labels through Init and shows a toast naming the field last opened, which is held in the static
 * title. For the avatar, the page checks the user's state, shows an action sheet and gets a photo
 * from the album or camera. After a one-second timer the photo is cropped, written to a cache
 * file, uploaded, and its URL stored on ChatCache.user. Both back paths unsubscribe before
 * leaving.
 */
using System;

using FormsControls.Base;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model.Local;
using ellavio.Logic;
using ellavio.Model.local;
using Acr.UserDialogs;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Model.Server;
using System.Threading.Tasks;
using System.IO;
using Plugin.Media;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyModifyInfo : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyModifyInfo";
        /// <summary>
        /// Set on the first back_Tapped so later taps return early and PopAsync runs only once.
        /// </summary>
        bool flag;
        /// <summary>
        /// Message key that the constructor subscribes to and that updateImage and UpdateUsersed
        /// also send.
        /// </summary>
        public const string UpdateUsersComplated = "UpdateUsersComplated";
        /// <summary>
        /// Blocks a second avatar tap while the user-state check in updateavatar_Tapped is pending.
        /// </summary>
        private bool isavatar;
        /// <summary>
        /// Static, so it is shared by every instance; it records the editor page last opened and is
        /// only written in this file.
        /// </summary>
        private static string tempPageName = string.Empty;
        /// <summary>
        /// Static and shared; each tap handler sets it, and UpdateUsersed reads it for its success
        /// toast, so the toast names the field last opened.
        /// </summary>
        private static string title = string.Empty;


        /// <summary>
        /// Read-only; the constructor assigns it and the page exposes it through IAnimationPage.
        /// </summary>
        public IPageAnimation PageAnimation
        {
            get;
        }

        public MyModifyInfo()
        {
            // The page slides in from the right at medium duration.
            var pageAnimation = new PushPageAnimation();
            pageAnimation.Duration = AnimationDuration.Medium;
            pageAnimation.Subtype = AnimationSubtype.FromRight;
            PageAnimation = pageAnimation;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // These subscriptions are removed in CancelListening, which both back paths call.
            MessagingCenter.Subscribe<UserClient, ServerState>(this, UpdateUsersComplated, UpdateUsersed);
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdateMobileComplated", UpdateMobileed);
            flag = false;
            isavatar = false;
            Init();
            DSHelper.UmengAnalytics.PageStart("用户信息详情页");
        }
        /// <summary>
        /// Waits one second before starting the upload; the callback returns false, so the timer
        /// fires only once.
        /// </summary>
        async void ChoosePhotoCommandAction(string path)
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                updateImage(path);
                return false;
            });
        }

        async Task updateImage(string path)
        {
            // Crops the picked image and returns it as bytes, which are then written to a local
            // file for FileUpLoad.
            var btyes = await CrossXMethod.Current.CropImageFromOriginalToBytes(path);

            // The file name is whole Unix seconds, so 1,700,000,000 seconds gives
            // "1700000000img.jpg".
            TimeSpan timesp = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string newname = Convert.ToInt64(timesp.TotalSeconds).ToString();

            var picFile = DSHelper.FileHelper.GetCacheDirectory() + "/" + newname + "img.jpg";
            File.WriteAllBytes(picFile, btyes);
            // The result carries state, filePath on success, and mess for the failure toast.
            var fileModel = await FileUpLoadUtility.FileUpLoad(picFile, " ywg_user");
            if (fileModel.state)
            {
                var url = fileModel.filePath;
                // The URL is saved to the shared cache and persisted before the image on screen
                // changes.
                ChatCache.user.img = url;
                UserInfo.SaveUser(ChatCache.user);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // img can hold several comma-separated entries; only the first is shown.
                    avatarimg.Source = ChatCache.user.img.Split(',')[0];
                });
                MessagingCenter.Send<MyModifyInfo>(this, UpdateUsersComplated);
            }
            else
            {
                UserDialogs.Instance.Toast(fileModel.mess);
            }
        }

        /// <summary>
        /// Hides the loading indicator and, on status 1, redraws the mobile label from the cache
        /// rather than from the message.
        /// </summary>
        private void UpdateMobileed(UserClient arg1, ServerState arg2)
        {
            UserDialogs.Instance.HideLoading();
            if (arg2.status == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    mobileLabel.Text = ChatCache.user.mobile;
                });

            }
        }

        void Init()
        {
            // Runs on the main thread because it writes controls; every value comes from
            // ChatCache.user.
            Device.BeginInvokeOnMainThread(() =>
            {

                // A sex of 1 picks the male default image and any other value the female one; this
                // is used only when img is null or empty.
                var defaultimg = ChatCache.user.sex == 1 ? "defalut_man.png": "defalut_woman.png";
                avatarimg.Source = string.IsNullOrEmpty(ChatCache.user.img) ? defaultimg : ChatCache.user.img.Split(',')[0];
                mobileLabel.Text = ChatCache.user.mobile;
                nameLabel.Text = ChatCache.user.name;
                sexLabel.Text = ChatCache.user.sex == 1 ? "男" : "女";
                // Keeps the numeric sex so sex_Tapped can seed the MySex page with it.
                sexLabel.BindingContext = ChatCache.user.sex;
                // Long text is cut to its first 16 characters, so a 20-character name shows only
                // 16.
                cnameLabel.Text = ChatCache.user.companyshort.Length>16? ChatCache.user.companyshort.Substring(0, 16) : ChatCache.user.companyshort;
                // Null or empty values show as ""; others are cut to 16 characters the same way,
                // but the phone below is never cut.
                canameLabel.Text = string.IsNullOrEmpty(ChatCache.user.company) ? "" : ChatCache.user.company.Length>16? ChatCache.user.company.Substring(0,16): ChatCache.user.company;
                stnameLabel.Text = string.IsNullOrEmpty(ChatCache.user.stname) ? "" : ChatCache.user.stname.Length > 16 ? ChatCache.user.stname.Substring(0, 16) : ChatCache.user.stname;
                snameLabel.Text = string.IsNullOrEmpty(ChatCache.user.sname) ? "" : ChatCache.user.sname.Length > 16 ? ChatCache.user.sname.Substring(0, 16) : ChatCache.user.sname;
                siteLabel.Text = string.IsNullOrEmpty(ChatCache.user.site) ? "" : ChatCache.user.site.Length > 16 ? ChatCache.user.site.Substring(0, 16) : ChatCache.user.site;
                phoneLabel.Text = string.IsNullOrEmpty(ChatCache.user.phone) ? "" : ChatCache.user.phone;
            });
        }

        /// <summary>
        /// Runs when the update-complete message arrives; status 1 shows a success toast, redraws
        /// all labels and sends the message on, and any other status shows the server error.
        /// </summary>
        private void UpdateUsersed(UserClient arg1, ServerState arg2)
        {
            if (arg2.status == 1)
            {
                UserDialogs.Instance.Toast($"{title}修改成功");
                Init();
                MessagingCenter.Send<MyModifyInfo>(this, UpdateUsersComplated);
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
            }
        }

        /// <summary>
        /// Opens the phone editor only when the server state is 1 and OpenPageVerification allows
        /// it; otherwise it shows the server error.
        /// </summary>
        async void mobile_Tapped(object sender, EventArgs e)
        {
            var serverState = await new UserClient().CheckUserState();
            if (serverState.status == 1)
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyPhone"))
                {
                    Navigation.PushAsync(new MyModifyPhone());
                }
            }
            else
            {
                UserDialogs.Instance.Toast(serverState.error);
            }
        }

        /// <summary>
        /// Packs the field key, current value and display title into an EasyUser that becomes the
        /// editor's BindingContext; ischeck is passed through, and only name and companyshort pass
        /// true.
        /// </summary>
        void OpenUpdateText(string name, string value, string title1, bool ischeck = false)
        {
            var easyuser = new EasyUser();
            easyuser.name = name;
            easyuser.value = value;
            easyuser.title = title1;
            title = easyuser.title;
            easyuser.ischeck = ischeck;
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyText"))
            {
                tempPageName = "ellavio.Pages.My.MyModifyText";
                MyModifyText page = new MyModifyText
                {
                    BindingContext = easyuser
                };
                Navigation.PushAsync(page);
            }
        }

        void name_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("name", ChatCache.user.name, "姓名",true);
        }
        void cname_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("companyshort", ChatCache.user.companyshort, "公司简称", true);
        }
        void caname_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("company", ChatCache.user.company, "公司全称");
        }
        void site_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("site", ChatCache.user.site, "办公地址");
        }
        void phone_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("phone", ChatCache.user.phone, "固定电话");
        }

        /// <summary>
        /// One-shot: ends page analytics, unsubscribes, then pops.
        /// </summary>
        void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            flag = true;
            DSHelper.UmengAnalytics.PageEnd("用户信息详情页");
            CancelListening();
            Navigation.PopAsync();
        }



        /// <summary>
        /// Hardware back does the same cleanup as back_Tapped but has no flag guard.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DSHelper.UmengAnalytics.PageEnd("用户信息详情页");
            CancelListening();
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Removes both subscriptions made in the constructor.
        /// </summary>
        void CancelListening()
        {
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, UpdateUsersComplated);
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateMobileComplated");
        }

        /// <summary>
        /// Seeds MySex with the numeric sex stored in sexLabel.BindingContext, turned into a
        /// string.
        /// </summary>
        void sex_Tapped(object sender, EventArgs e)
        {
            title = "性别";
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MySex"))
            {
                tempPageName = "ellavio.Pages.My.MySex";
                MySex page = new MySex()
                {
                    BindingContext=new ellavio.Model.Local.Sex("",sexLabel.BindingContext.ToString(),true)
                };
                Navigation.PushAsync(page);
            }
        }
        void steel_Tapped(object sender, EventArgs e)
        {
            // Calls Multiselect with the current stids, then opens Select with a model naming
            // stids as the id field and stname as the name field.
            UserClient userClient = new UserClient();
            userClient.Multiselect("texture", "GetOfferSteel", new System.Collections.Generic.Dictionary<string, string> { }, ChatCache.user.stids);

            SelectModel selectModel = new SelectModel()
            {
                name = "stids",tname="stname",idlist= ChatCache.user.stids,
                title = "钢厂"
            };
            title = selectModel.title;
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.Select"))
            {
                tempPageName = "ellavio.Pages.My.Select";
                Select page = new Select()
                {
                    BindingContext = selectModel
                };
                Navigation.PushAsync(page);
            }
        }
        /// <summary>
        /// Same pattern as steel_Tapped, using sids/sname and the "tools"/"GetAllTrade" arguments.
        /// </summary>
        void sname_Tapped(object sender, EventArgs e)
        {
            SelectModel selectModel = new SelectModel();
            UserClient userClient = new UserClient();
            userClient.Multiselect("tools", "GetAllTrade", new System.Collections.Generic.Dictionary<string, string> { }, ChatCache.user.sids);
            selectModel.name = "sids"; selectModel.tname = "sname"; selectModel.idlist = ChatCache.user.sids; selectModel.title = "品名";
            title = selectModel.title;
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.Select"))
            {
                tempPageName = "ellavio.Pages.My.Select";
                Select page = new Select()
                {
                    BindingContext = selectModel
                };
                Navigation.PushAsync(page);
            }
        }
        /// <summary>
        /// isavatar blocks re-entry only while CheckUserState is pending; both branches clear it
        /// once it returns.
        /// </summary>
        async void updateavatar_Tapped(object sender, EventArgs e)
        {
            if (isavatar)
            {
                return;
            }
            isavatar = true;

            var serverState = await new UserClient().CheckUserState();
            if (serverState.status == 1)
            {
                UpdateAvatarAsync();
                isavatar = false;
            }
            else
            {
                UserDialogs.Instance.Toast(serverState.error);
                isavatar = false;
            }
        }

        /// <summary>
        /// The sheet offers cancel, album and camera; cancel or any other result leaves file null,
        /// so the method returns without uploading.
        /// </summary>
        async Task UpdateAvatarAsync()
        {
            isavatar = false;
            string action = await UserDialogs.Instance.ActionSheetAsync(null, "取消", null, null, "相册", "相机");
            Plugin.Media.Abstractions.MediaFile file = null;
            string path = string.Empty;
            switch (action)
            {
                case ("相册"):
                    // Asks for photo and storage permissions, then initializes the media plugin;
                    // if picking is unsupported, a toast is shown and the method stops.
                    PermissionUtility.RequestPermissions(Plugin.Permissions.Abstractions.Permission.Photos,Plugin.Permissions.Abstractions.Permission.Storage);
                    await CrossMedia.Current.Initialize();
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        UserDialogs.Instance.Toast("没有相册选择权限"); return;
                    }
                     file = await CrossMedia.Current.PickPhotoAsync();

                    break;
                case ("相机"):
                    {
                        // The camera permission request runs only when the platform is Android.
                        if (Device.RuntimePlatform == "Android")
                        {
                            PermissionUtility.RequestPermissions(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                        }
                        await CrossMedia.Current.Initialize();
                        if (!CrossMedia.Current.IsTakePhotoSupported)
                        {
                            UserDialogs.Instance.Toast("没有相机选择权限"); return;
                        }
                        // Cropping is allowed, and the photo is saved as Sample/test.jpg.
                        file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                        {
                            AllowCropping = true,//support cropping image in a square.
                            Directory = "Sample",
                            Name = "test.jpg"
                        });                 
                    }

                    break;
            }

            if (file == null) { return; }
            
            // Only the file path is passed on; the cropping, upload and cache update happen in
            // updateImage.
            ChoosePhotoCommandAction(file.Path);
        }

        /// <summary>
        /// Empty IAnimationPage callbacks; the page does nothing when an animation starts or
        /// finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
