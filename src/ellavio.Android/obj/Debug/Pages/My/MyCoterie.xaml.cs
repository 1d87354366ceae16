/*
 * Lets the user pick which circles to follow, up to `ChatCache.user.uccount`, and then either
 * hands the choice back or submits it to the server. `slist` holds the circle groups: group 0 is
 * the current selection, and every later group lists candidates. Each item's `pinyin` field is a
 * state tag ("add", "close", "select_check"), and the row image is set to match it. Results arrive
 * through `MessagingCenter`: the full list, cells that add a circle, and the server's reply to a
 * switch. The subscriptions stay active until `CancelListening` runs, and each way of leaving the
 * page calls it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Server;
using ellavio.Pages.My.ListCell;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCoterie : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyCoterie";
        /// <summary>
        /// Stays null until `CoterieAlled` stores the received groups, so the tap, add and confirm
        /// handlers all depend on that message having arrived first.
        /// </summary>
        List<ServerCircleList> slist;


        /// <summary>
        /// Guards the back button against a second tap; nothing here resets it, so later back taps
        /// are ignored.
        /// </summary>
        bool flag = false;

        /// <summary>
        /// Copied from the `BindingContext`. When true, confirming returns the selection to the
        /// caller; when false, it submits the selection to the server.
        /// </summary>
        bool isreg = false;

        /// <summary>
        /// The same message name is used to receive the server reply (sender `CircleClient`) and to
        /// announce success (sender `MyCoterie`); the different sender types keep the page from
        /// receiving its own announcement.
        /// </summary>
        public const string SwitchCircleComplated = "SwitchCircleComplated";
        public const string SelectCircleComplated = "SelectCircleComplated";
        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// `isadd` only changes the confirm button's label.
        /// </summary>
        public MyCoterie(bool isadd = false)
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };

            InitializeComponent();

            this.Disappearing += MyCoterie_Disappearing;
            this.Appearing += MyCoterie_Appearing;

            NavigationPage.SetHasNavigationBar(this, false);

            // These three subscriptions are removed together in `CancelListening`.
            MessagingCenter.Subscribe<CircleClient, List<ServerCircleList>>(this, "GetAllCircleComplated", CoterieAlled);
            MessagingCenter.Subscribe<DefaultCell, ServerCircle>(this, "AddCircleComplated", AddCircleed);
                
            MessagingCenter.Subscribe<CircleClient,SwitchCircle>(this, SwitchCircleComplated, SwitchCircleed);

        
            // Marks the page as open while it is listening; `CancelListening` removes the marker.
            MemoryCacheUtility.Add("MyCoterieKey", true);

            this.BindingContextChanged += MyCoterie_BindingContextChanged;
            flag = false;
            UmengAnalytics.PageStart("圈子选择页");

            // Tapping a candidate tagged "add" appends a copy tagged "close" to the selection;
            // tapping a "close" item removes it and retags the matching candidates as "add".
            GroupedView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                var circleinfo = (ServerCircle)e.SelectedItem;
                if (circleinfo == null)
                    return;

                // Clearing the selection lets the same row be tapped again. The handler fires
                // again with null and exits at the check above.
                GroupedView.SelectedItem = null;
                if (circleinfo.pinyin == "add")
                {
                    // Adding is allowed only below the limit. For example, with uccount 5 and 5
                    // circles already selected, the toast is shown instead.
                    if (ChatCache.user.uccount > slist[0].Count)
                    {
                        for (int i = 0; i < slist[0].Count; i++)
                        {
                            if (slist[0][i].id == circleinfo.id)
                            {
                                UserDialogs.Instance.Toast("不能重复添加同一个圈子");
                                return;
                            }
                        }
                        // Marks the candidate rows as chosen, then adds a separate copy to group 0
                        // so that the candidate keeps its own tag.
                        RemoveList(circleinfo);
                        slist[0].Add(new ServerCircle { id = circleinfo.id, name = circleinfo.name, pinyin = "close", img = "close.png" });
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("只能关注" + ChatCache.user.uccount + "个圈子");
                        return;
                    }
                }
                else
                if (circleinfo.pinyin == "close")
                {
                    for (int i = 0; i < slist[0].Count; i++)
                    {
                        if (slist[0][i].id == circleinfo.id)
                        {
                            slist[0].Remove(slist[0][i]);
                        }
                    }

                    // Group 0 is skipped; only the candidate groups are reset to "add".
                    for (int i = 1; i < slist.Count; i++)
                    {
                        for (int j = 0; j < slist[i].Count; j++)
                        {
                            if (slist[i][j].id == circleinfo.id)
                            {
                                var data = slist[i][j];
                                data.img = "add.png";
                                data.pinyin = "add";
                                // Writing the item back through the indexer stores the change in
                                // the group.
                                slist[i][j] = data;

                            }
                        }

                    }
                }
            };

            if (isadd)
            {
                ok.Text = "下一步";
            }
            else
            {
                ok.Text = "确定";
            }



        }

        /// <summary>
        /// The chat client is stopped while this page is visible and started again when it
        /// disappears.
        /// </summary>
        void MyCoterie_Appearing(object sender, System.EventArgs e)
        {
            NewChatClient.Stop();
        }

        void MyCoterie_Disappearing(object sender, System.EventArgs e)
        {
            NewChatClient.Start();
        }


        void MyCoterie_BindingContextChanged(object sender, System.EventArgs e)
        {
            // The `BindingContext` must be a `bool`; any other value, or null, makes the unboxing
            // cast throw.
            isreg = (bool)BindingContext;
        }

        void SwitchCircleed(CircleClient arg1, SwitchCircle arg2)
        {
            UserDialogs.Instance.HideLoading();


            // Status 1 means the server accepted the switch. On any other status, the confirm
            // button is re-enabled so the user can retry after reading the error.
            if (arg2.status == 1)
            {
                CacheUtility.Add("USERLOGINKEY", false);
                // Not awaited, so this handler returns before the page is popped.
                HandleAsync(arg2.circleList);
            }
            else
            {
                ok.IsEnabled = true;
                UserDialogs.Instance.Toast(arg2.error);
            }




        }

        async Task HandleAsync(List<ServerCircle> list)
        {
            // Sent as `MyCoterie`, so this page's own subscription, which expects a `CircleClient`
            // sender, does not receive it.
            MessagingCenter.Send<MyCoterie>(this, SwitchCircleComplated);
            CancelListening();
            // Local chat data is reloaded only outside registration mode, before the page closes.
            if (isreg == false)
            await NewChatClient.InitLocalData();

            UmengAnalytics.PageEnd("圈子选择页");
            await Navigation.PopAsync();


           

        }

        /// <summary>
        /// Handles a circle added from a cell. The count limit is checked before the duplicate
        /// check, and the incoming object itself is retagged and added.
        /// </summary>
        void AddCircleed(DefaultCell arg1, ServerCircle circle)
        {

            if(slist[0].Count >= ChatCache.user.uccount)
                {
                UserDialogs.Instance.Toast("只能关注" + ChatCache.user.uccount + "个圈子");
                return;
            }
            for (int i = 0; i < slist[0].Count; i++)
            {
                if (slist[0][i].id == circle.id)
                {
                    UserDialogs.Instance.Toast("不能重复添加同一个圈子");
                    return;
                }
            }
                        
            circle.pinyin = "close";
            circle.img = "close.png";
            slist[0].Add(circle);
            // Runs after the add, so candidates with the same id show as chosen.
            RemoveList(circle);


        }

        void CoterieAlled(CircleClient arg1, List<ServerCircleList> list)
        {
            UserDialogs.Instance.HideLoading();

            // The list is replaced and rebound on the main thread because the `ItemsSource` is a
            // UI property.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.slist = list;
                GroupedView.ItemsSource = slist;

            });


        }

        private void updateCircle_Tapped(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Retags every candidate with the given id as "select_check", in all groups after group 0;
        /// group 0 itself is left unchanged.
        /// </summary>
        void RemoveList(ServerCircle circle)
        {
            for (int i = 1; i < slist.Count; i++)
            {
                for (int j = 0; j < slist[i].Count; j++)
                {
                    if (slist[i][j].id == circle.id)
                    {
                        var data = slist[i][j];
                        data.img = "select_check.png";
                        data.pinyin = "select_check";
                        slist[i][j] = data;
                    }
                }

            }
        }

        void back_Tapped(object sender, System.EventArgs e)
        {
            if (flag) return;
            flag = true;

            UmengAnalytics.PageEnd("圈子选择页");
            CancelListening();
            // Not awaited; the `flag` check above keeps repeated taps from popping twice.
            Navigation.PopAsync();

        }

        protected override bool OnBackButtonPressed()
        {
            // Ends page tracking and drops the subscriptions, but leaves the actual back
            // navigation to the base result.
            UmengAnalytics.PageEnd("圈子选择页");

            CancelListening();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Must run before the page leaves; otherwise the handlers stay registered for the page
        /// instance.
        /// </summary>
        void CancelListening()
        {
            MemoryCacheUtility.Remove("MyCoterieKey");
            MessagingCenter.Unsubscribe<DefaultCell, ServerCircle>(this, "AddCircleComplated");
            MessagingCenter.Unsubscribe<CircleClient, List<ServerCircleList>>(this, "GetAllCircleComplated");
            MessagingCenter.Unsubscribe<CircleClient, SwitchCircle>(this, SwitchCircleComplated);

        }

       

        void search_Clicked(object sender, System.EventArgs e)
        {
            // Requests the circle list and opens the search page, but only if `PageUtility`
            // approves opening it.
            CircleClient circle = new CircleClient();

            circle.GetCircleList();
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyCoterieSearch"))
                Navigation.PushAsync(new MyCoterieSearch());

        }

        void ok_Clicked(object sender, System.EventArgs e)
        {
            // An empty selection is rejected in both modes.
            if (slist[0].Count == 0)
            {
                UserDialogs.Instance.Toast("请先添加圈子");
                return;
            }
            // In registration mode, the selection collection itself is sent to the caller and
            // nothing is submitted.
            if (isreg)
            {
                MessagingCenter.Send<MyCoterie, System.Collections.ObjectModel.ObservableCollection<ServerCircle>>(this, SelectCircleComplated, slist[0]);
                CancelListening();
                UmengAnalytics.PageEnd("圈子选择页");
                Navigation.PopAsync();
            }
            else
            {
                CircleClient circle = new CircleClient();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var builder = new System.Text.StringBuilder();

                // Joins the selected ids with commas and no trailing separator; for ids 3 and 7
                // this gives "3,7".
                for (int i = 0; i < slist[0].Count; i++)
                {
                    if (i == 0)
                        builder.Append(slist[0][i].id);
                    else
                        builder.Append("," + slist[0][i].id);
                }

                dic.Add("cid", builder.ToString());
                UserDialogs.Instance.ShowLoading("数据提交中");
                // The button stays disabled while the request is pending. `SwitchCircleed`
                // re-enables it only on failure, since the page pops on success.
                ok.IsEnabled = false;

                circle.SwitchCircle(dic);
            }

        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        /// <summary>
        /// Same rules as the constructor's tap handler, except that an added circle is the tapped
        /// item itself, retagged in place, rather than a copy.
        /// </summary>
        void GroupedView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            var circleinfo = (ServerCircle)e.SelectedItem;
            if (circleinfo == null)
                return;

            GroupedView.SelectedItem = null;
            if (circleinfo.pinyin == "add")
            {
                if (ChatCache.user.uccount > slist[0].Count)
                {
                    for (int i = 0; i < slist[0].Count; i++)
                    {
                        if (slist[0][i].id == circleinfo.id)
                        {
                            UserDialogs.Instance.Toast("不能重复添加同一个圈子");
                            return;
                        }
                    }
                    RemoveList(circleinfo);
                    circleinfo.pinyin = "close";
                    circleinfo.img = "close.png";
                    slist[0].Add(circleinfo);
                }
                else
                {
                    UserDialogs.Instance.Toast("只能关注" + ChatCache.user.uccount + "个圈子");
                    return;
                }
            }
            else
            if (circleinfo.pinyin == "close")
            {
                for (int i = 0; i < slist[0].Count; i++)
                {
                    if (slist[0][i].id == circleinfo.id)
                    {
                        slist[0].Remove(slist[0][i]);
                    }
                }

                for (int i = 1; i < slist.Count; i++)
                {
                    for (int j = 0; j < slist[i].Count; j++)
                    {
                        if (slist[i][j].id == circleinfo.id)
                        {
                            var data = slist[i][j];
                            data.img = "add.png";
                            data.pinyin = "add";
                            slist[i][j] = data;

                        }
                    }

                }
            }
        }
    }
}
