/*
 * Shows a multi-select editor for one user field, with a grouped list where group 0 holds chosen
 * items and group 1 holds the remaining candidates. Loading starts in the constructor and ends
 * when a "MultiselectComplated" message delivers the groups. Tapping a candidate moves it to group
 * 0, and its close control moves it back. The search box filters group 1. OK submits the choices
 * through UserClient, and the page pops when the "UpdateUsersComplated" message reports status 1.
 * Both leave paths unsubscribe from the messages first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Model.Local;
using ellavio.Model.Server;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using FormsControls.Base;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Select : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.Select";
        /// <summary>
        /// Set from BindingContext; its title labels the page and its name is the key used for the
        /// submitted value.
        /// </summary>
        SelectModel smodel;
        /// <summary>
        /// Unfiltered groups as received; group 1 here is the source that search rebuilds the
        /// displayed candidates from.
        /// </summary>
        List<ServerMultiSelectCurrency> tlist;
        /// <summary>
        /// Displayed groups bound to GroupedView, rebuilt as copies of tlist's groups so that
        /// filtering group 1 leaves tlist intact.
        /// </summary>
        List<ServerMultiSelectCurrency> list;
        public IPageAnimation PageAnimation { get; }
        public Select ()
		{
            list = new List<ServerMultiSelectCurrency>();
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);

            // Subscribed before any request completes; both subscriptions are removed in
            // CancelListening when leaving the page.
            MessagingCenter.Subscribe<UserClient, List<ServerMultiSelectCurrency>>(this, "MultiselectComplated", Multiselected);
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdateUsersComplated", UpdateUsersed);
            BindingContextChanged += Select_BindingContextChanged;
            flag = false;
            ControlUtility.TextClear(content, cclear, contentclear);
            DS.DSHelper.UmengAnalytics.PageStart("用户信息多选修改页");
            // The loading dialog stays up until Multiselected hides it.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("数据加载中");
        }
        private void Select_BindingContextChanged(object sender, EventArgs e)
        {
            smodel = (SelectModel)this.BindingContext;
            tilte.Text = "选择" + smodel.title;
            content.Placeholder = "请输入" + smodel.title;
        }
        private void UpdateUsersed(UserClient arg1, ServerState arg2)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            if(arg2.status == 1)
            {
                DS.DSHelper.UmengAnalytics.PageEnd("用户信息多选修改页");
                CancelListening();
                Navigation.PopAsync();
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(arg2.error);
            }
        }
        private void Multiselected(UserClient arg1, List<ServerMultiSelectCurrency> arg2)
        {
            tlist = arg2;
            // Copies each received group into a new group with the same title, so list and tlist
            // share the items but not the group collections.
            for(int i=0;i<tlist.Count;i++)
            {
                ServerMultiSelectCurrency catelist = new ServerMultiSelectCurrency(tlist[i].title);
                for (int j=0;j<tlist[i].Count;j++)
                {
                    catelist.Add(tlist[i][j]);
                }
                list.Add(catelist);
            }
            GroupedView.ItemsSource = list;
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Blocks repeat taps on the back control; it is never reset on this page, so only the
        /// first tap pops.
        /// </summary>
        bool flag;
        void back_Tapped(object sender, System.EventArgs e)
        {
            if (flag)
                return;
            flag = true;
            DS.DSHelper.UmengAnalytics.PageEnd("用户信息多选修改页");
            CancelListening();
            Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            DS.DSHelper.UmengAnalytics.PageEnd("用户信息多选修改页");
            CancelListening();
            // Returns the base result, so the default back handling still decides whether the page
            // closes.
            return base.OnBackButtonPressed();
        }
        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<UserClient, List<ServerMultiSelectCurrency>>(this, "MultiselectComplated");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateUsersComplated");
        }
        void close_Tapped(object sender, System.EventArgs e)
        {
            MultiSelectCurrency tdata = (MultiSelectCurrency)((StackLayout)sender).BindingContext;
            if (tdata!=null && tdata.visible)
            {
                // The source is detached while both groups change and reattached afterward, so the
                // view binds again to the updated groups.
                GroupedView.ItemsSource = null;
                list[0].Remove(tdata);
                tlist[0].Remove(tdata);
                tdata.visible = false;
                tdata.img = string.Empty;
                UpdateList(tdata);
                GroupedView.ItemsSource = list;
            }

        }
        private void UpdateList(MultiSelectCurrency data)
        {
            // Inserts before the first candidate with a larger number, e.g. numbers 1, 3, 5 and
            // data 4 puts it at index 2, ahead of 5; if none is larger it is appended.
            for (int i=0;i<list[1].Count;i++)
            {
                if (list[1][i].number > data.number)
                {
                    list[1].Insert(i, data);
                    // The same index is used for the unfiltered group.
                    tlist[1].Insert(i, data);
                    return;
                }
            }
            list[1].Add(data);
            tlist[1].Add(data);
        }
        void row_Tapped(object sender, System.EventArgs e)
        {
            MultiSelectCurrency tdata = (MultiSelectCurrency)((StackLayout)sender).BindingContext;
            if (tdata != null && !tdata.visible)
            {
                list[1].Remove(tdata);
                tlist[1].Remove(tdata);
                tdata.visible = true;
                tdata.img = "close.png";
                list[0].Add(tdata);
                tlist[0].Add(tdata);
            }
        }
        void ok_Tapped(object sender, System.EventArgs e)
        {
            // Nothing is submitted with an empty selection; a toast asks the user to choose.
            if(list[0].Count==0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请选择" + smodel.title);
                return;
            }
            UserClient userClient = new UserClient();
            Dictionary<string, string> users = new Dictionary<string, string>();
            string selected = string.Empty;
            string title = string.Empty;
            // Joins ids with commas and names with "、", e.g. ids 3 and 7 named A and B give "3,7"
            // and "A、B" once the trailing separator is trimmed.
            for (int i = 0; i < list[0].Count; i++)
            {
                selected += list[0][i].id+",";
                title += list[0][i].name + "、";
            }
            users.Add(smodel.name, selected.TrimEnd(','));
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("数据提交中");
            userClient.UpdateUsers(users, title.TrimEnd('、'));
        }
        void content_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Group 1 is rebuilt from tlist on every change rather than filtered in place, so
            // deleting characters restores candidates.
            list[1].Clear();
            if (string.IsNullOrEmpty(content.Text)||string.IsNullOrEmpty(content.Text.Trim()))
            {
                for (int i = 0; i < tlist[1].Count; i++)
                {
                    list[1].Add(tlist[1][i]);
                }
                cclear.IsVisible = false;
            }
            else
            {
                for (int i = 0; i < tlist[1].Count; i++)
                {
                    // A candidate matches if the trimmed text is contained in its name, pinyin or
                    // zimu.
                    if (tlist[1][i].name.Contains(content.Text.Trim()) || tlist[1][i].pinyin.Contains(content.Text.Trim()) || tlist[1][i].zimu.Contains(content.Text.Trim()))
                    {
                        list[1].Add(tlist[1][i]);
                    }
                }
            }
        }
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}
