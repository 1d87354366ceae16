/*
 * Collects a user's name, company short name, sex and circles, then submits them together. Each
 * field is edited on its own pushed page, and that page reports back through a MessagingCenter
 * message subscribed in the constructor, which updates a label or the `data` field. `ok_Clicked`
 * validates the fields and sends a dictionary through `LoginRegClient`. The result comes back as
 * another message to `UpdateUsersCircleed`. On success that handler sets push tags, loads chat
 * data, unsubscribes and pops the page; the back button is blocked, so that is the normal way out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;

using ellavio.Model.Local;
using Plugin.Geolocator.Abstractions;
using ellavio.Model;
using ellavio.Logic.Utility;
using ellavio.Logic.Api;
using AsNum.XFControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using ellavio.DS.DSHelper;
using ellavio.Pages.RegLogin;
using ellavio.Model.local;
using ellavio.Pages.My;
using ellavio.Model.Server;
using ellavio.Model.Massage;
using ellavio.Logic.Chat;

namespace ellavio.Pages.RegLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerfectInfo : ContentPage,IAnimationPage
    {
        public const string pageName = "ellavio.Pages.RegLogin.PerfectInfo";
        private string type;
        /// <summary>
        /// Comma-joined IDs of the selected circles, written by `SelectCircleed`; an empty value
        /// makes `ok_Clicked` refuse to submit.
        /// </summary>
        private string data;
        public PerfectInfo()
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();
            // These subscriptions belong to this instance and stay active until `CancelListening`
            // removes them.
            MessagingCenter.Subscribe<ModifyText, EasyUser>(this, "SaveNameAndCompanyShortComplated", SaveNameed);
            MessagingCenter.Subscribe<MySex, ObservableCollection<Sex>>(this, "SelectSexComplated", SelectSexed);
            MessagingCenter.Subscribe<MyCoterie, ObservableCollection<ServerCircle>>(this, "SelectCircleComplated", SelectCircleed);
            // The server's answer to the submit in `ok_Clicked` arrives here rather than as a
            // return value.
            MessagingCenter.Subscribe<LoginRegClient, LoginData>(this, "UpdateUsersCircleComplated", UpdateUsersCircleed);
            this.BindingContextChanged += PerfectInfo_BindingContextChanged;
            DS.DSHelper.UmengAnalytics.PageStart("完善信息页");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void PerfectInfo_BindingContextChanged(object sender, EventArgs e)
        {
            this.type = this.BindingContext.ToString();
        }
        private async void UpdateUsersCircleed(LoginRegClient arg1, LoginData arg2)
        {
            // Closes the loading dialog opened in `ok_Clicked`, whether the update succeeded or
            // not.
            UserDialogs.Instance.HideLoading();
            if (arg2.status == 1)
            {
                SetTages();
                await NewChatClient.InitLocalData();
                ellavio.Model.Massage.GM.PerfectInfo.Send();
                UmengAnalytics.PageEnd("完善信息页");
                // Unsubscribing before the pop stops this page from handling later messages after
                // it has left the stack.
                CancelListening();
                await this.Navigation.PopAsync();
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
            }
        }

        private async Task SetTages()
        {
            try
            {
                var userTages = await new CircleClient().GetUserTag();
                var mg = ChatCache.user.circleuser;
                // The array needs one slot per user tag, one per circle and one extra for the
                // fixed final tag. For example, 2 user tags and 3 circles give length 6: indices
                // 0–1, then 2–4, then 5.
                string[] tages = new string[userTages.Length + mg.Length + 1];
                for (int i = 0; i < userTages.Length; i++)
                {
                    tages[i] = userTages[i];
                }
                for (int i = 0; i < mg.Length; i++)
                {
                    tages[userTages.Length + i] = mg[i].ToString();
                }
                tages[tages.Length - 1] = "语音";
                Push.SetTags(tages);
            }
            catch (Exception)
            {
            }
        }

        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<ModifyText, EasyUser>(this, "SaveNameAndCompanyShortComplated");
            MessagingCenter.Unsubscribe<MySex, ObservableCollection<Sex>>(this, "SelectSexComplated");
            MessagingCenter.Unsubscribe<MyCoterie, ObservableCollection<ServerCircle>>(this, "SelectCircleComplated");
            MessagingCenter.Unsubscribe<LoginRegClient, LoginData>(this, "UpdateUsersCircleComplated");
        }

        private void SelectCircleed(MyCoterie arg1, ObservableCollection<ServerCircle> arg2)
        {
            string tStr = string.Empty;
            string tId = string.Empty;
            // Builds a display string and an ID string in one pass. For example, A (id 3) and B
            // (id 7) give "A、B、" and "3,7,", which are trimmed to "A、B" and "3,7".
            for (int i = 0; i < arg2.Count; i++)
            {
                tStr += arg2[i].name + "、";
                tId += arg2[i].id + ",";
            }

            string value = tStr.TrimEnd('、');
            // Only the label is cut to 16 characters; `data` keeps every selected ID.
            circlelable.Text = value.Length > 16 ? value.Substring(0, 16) : value;
            data = tId.TrimEnd(',');
        }

        private void SelectSexed(MySex arg1, ObservableCollection<Sex> arg2)
        {
            // If several entries are visible, the last one wins, because each visible entry
            // overwrites the text and value.
            for (int i = 0; i < arg2.Count; i++)
            {
                if (arg2[i].visible)
                {
                    sex.Text = arg2[i].name;
                    // The label's BindingContext holds the selected sex value, which
                    // `sexbtn_Tapped` and `ok_Clicked` read back.
                    sex.BindingContext = arg2[i].value;
                }
            }
        }

        private void SaveNameed(ModifyText arg1, EasyUser arg2)
        {
            var key = arg2.name;
            // `ModifyText` reports which field it edited through `name`. Any key other than "name"
            // is treated as the company short name.
            if (key == "name")
            {
                name.Text = arg2.value.Length > 16 ? arg2.value.Substring(0, 16) : arg2.value;
            }
            else
            {
                cname.Text = arg2.value.Length > 16 ? arg2.value.Substring(0, 16) : arg2.value;
            }
        }

        private void OpenUpdateText(string name, string value, string title)
        {
            // The name, value and title go to `ModifyText` as its BindingContext; its edit is
            // reported back through the message handled by `SaveNameed`.
            var obj = new EasyUser() { name = name, value = value, title = title };
            title = obj.title;
            if (PageUtility.OpenPageVerification(ModifyText.pageName))
            {
                var nextPage = new ModifyText()
                {
                    BindingContext = obj
                };
                this.Navigation.PushAsync(nextPage);
            }
        }

        void namebtn_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("name", name.Text, "姓名");
        }

        void cnamebtn_Tapped(object sender, EventArgs e)
        {
            OpenUpdateText("companyshort", cname.Text, "公司简称");
        }

        void sexbtn_Tapped(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification(MySex.pageName))
            {
                var nextpage = new MySex()
                {
                    BindingContext = new ellavio.Model.Local.Sex("", sex.BindingContext.ToString(), false)
                };
                this.Navigation.PushAsync(nextpage);
            }
        }

        async void circlebtn_Tapped(object sender, EventArgs e)
        {
            var client = new ellavio.Logic.Api.UserClient();
            client.RefreshUser();
            var cclient = new ellavio.Logic.Api.CircleClient();
            UserDialogs.Instance.ShowLoading("定位信息获取中");
            Plugin.Geolocator.Abstractions.Position pos = await ellavio.Logic.Utility.LocationUtility.GetLoction(true, 10);
            // This local dictionary shadows the `data` field, so the stored circle IDs are not
            // changed here.
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("latitude", pos.Latitude.ToString());
            data.Add("longitude", pos.Longitude.ToString());
            UserDialogs.Instance.ShowLoading("数据加载中");
            // The circle list page is created and pushed only when `OpenPageVerification` returns
            // true.
            if (PageUtility.OpenPageVerification(MyCoterie.pageName))
            {
                var mc = new MyCoterie(true);
                // Waits for the circle list request, sent with the current coordinates, to finish
                // before pushing the page.
                await cclient.GetAllCircle(data);
                mc.BindingContext = true;
                this.Navigation.PushAsync(mc);
            }
        }

        void ok_Clicked(object sender, EventArgs e)
        {
            // Checking both the raw and the trimmed text rejects null, empty and whitespace-only
            // names.
            if (string.IsNullOrEmpty(name.Text) || string.IsNullOrEmpty(name.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入姓名");
                return;
            }
            // Checks run in the order name, company, circle. The first failure shows a toast and
            // stops the submit.
            if (name.Text.Trim().Length > 20)
            {
                UserDialogs.Instance.Toast("姓名长度不能超过20个字");
                return;
            }
            if (string.IsNullOrEmpty(cname.Text) || string.IsNullOrEmpty(cname.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入公司简称");
                return;
            }
            if (cname.Text.Trim().Length > 20)
            {
                UserDialogs.Instance.Toast("公司简称长度不能超过20个字");
                return;
            }
            if (string.IsNullOrEmpty(data))
            {
                UserDialogs.Instance.Toast("请选择圈子");
                return;
            }
            var bundle = new Dictionary<string, string>();
            bundle.Add("name", name.Text.Trim());
            // The sex field's BindingContext, set by `SelectSexed`, holds the value that is sent.
            bundle.Add("sex", sex.BindingContext.ToString());
            bundle.Add("companyshort", cname.Text.Trim());
            bundle.Add("cidlist", data);
            var pushid = Push.GetRegID();
            bundle.Add("pushid", pushid);
            var client = new LoginRegClient();
            UserDialogs.Instance.ShowLoading("完善信息中");
            // No result is awaited here; the response is handled by `UpdateUsersCircleed` through
            // the subscribed message.
            client.UpdateUsersCircle(bundle);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page stays open until the
            // update succeeds.
            return true;
        }
        #region 页面动画
        /// <summary>
        /// The constructor sets this to slide the page up from the bottom when it is pushed.
        /// </summary>
        public IPageAnimation PageAnimation { get; }
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion
    }
}
