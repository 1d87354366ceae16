/*
 * Runs a keyword search over the user's saved directory entries and lets them call or remove each
 * one. A search tap, a pull-to-refresh or a successful delete calls LoadDataByPage with page 1.
 * Scrolling to the last row calls it with the next page number. Each call sends the key and page
 * through EntdirClient.GetCollCardList and appends the results to the ObservableCollection bound
 * to listView. IsLaodData and IsSearch are shared flags that change how scrolling and empty
 * results are handled.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Model.Tool;
using ellavio.Model.Server;
using ellavio.Logic.Tool;

using FormsControls.Base;

using Rg.Plugins.Popup.Extensions;
using ellavio.Logic.Utility;
using ellavio.DS;

namespace ellavio.Pages.tool.entdir
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EntdirCollectionSearch : ContentPage, IAnimationPage {
        public const string pageName = @"ellavio.Pages.tool.entdir.EntdirCollectionSearch";

        private EntdirClient entdirClient = new EntdirClient ();
        private ObservableCollection<Entdir> list = new ObservableCollection<Entdir> ();
        private int page = 1;
        /// <summary>
        /// Set to true whenever a load starts. The next ItemAppearing event resets it and is
        /// skipped, and no other code clears it.
        /// </summary>
        private bool IsLaodData = false;
        /// <summary>
        /// True only for an explicit search. Refresh and post-delete reloads set it false, so only
        /// a fresh search with no hits shows the not-found toast and disables pull-to-refresh.
        /// </summary>
        private bool IsSearch=false;

        public IPageAnimation PageAnimation {
            get;
        }

        public EntdirCollectionSearch () {
            PageAnimation = new PushPageAnimation {
                Duration = AnimationDuration.Normal,
                Subtype = AnimationSubtype.FromRight
            };
            InitializeComponent ();
            NavigationPage.SetHasNavigationBar (this, false);
            listView.IsPullToRefreshEnabled = true;
            listView.Refreshing += ListView_Refreshing;
            listView.ItemsSource = list;

            // Clearing the selection right away lets the same row be tapped again.
            listView.ItemSelected += (sender, e) => {
                ((ListView) sender).SelectedItem = null;  // de-select the row            
            };
            DS.DSHelper.UmengAnalytics.PageStart(@"钢企名录收藏搜索页");
            LockTools.Init ();
        }

        protected override void OnAppearing () {
            base.OnAppearing ();
            this.SearchKey.Focus ();
        }

        void SearchKey_TextChanged (object sender, TextChangedEventArgs e) {
            // Clears the results only when the text becomes empty. A null Text is ignored.
            if (SearchKey.Text != null && SearchKey.Text.Length == 0) {
                this.list.Clear ();
            }
        }

        private void onSearchTapped (object sender, EventArgs args) {
            IsSearch = true;
            LoadDataByPage (1);
        }

        private void ListView_ItemAppearing (object sender, ItemVisibilityEventArgs e) {
            Entdir item = (Entdir) e.Item;
            if (IsLaodData != false || item == null || this.list.Count == 0) {
                IsLaodData = false;
                return;
            }

            if (this.list[this.list.Count - 1].id == item.id) {
                // The next page is derived from the row count with a page size of 20. For example,
                // 40 rows gives ceil(2) + 1 = 3, and 45 rows gives ceil(2.25) + 1 = 4.
                int newPage = (int) (Math.Ceiling (this.list.Count / 20d) + 1);
                page = newPage;
                LoadDataByPage (page);

            }
        }

        private void ListView_Refreshing (object sender, EventArgs e) {
            IsSearch = false;
            LoadDataByPage (1);
        }

        private void ondelTapped (object sender, EventArgs args) {
            // ClassId holds the row's 1-based index assigned in LoadDataByPage, so the item is
            // looked up at index - 1.
            int index = Convert.ToInt32 ((sender as StackLayout).ClassId);
            DelArter (index);
        }
        /// <summary>
        /// Runs only after the user confirms the dialog. IsNeedRefresh on EntdirMain is raised
        /// after any confirmed delete attempt, whether it succeeded or not.
        /// </summary>
        async void DelArter (int index) {
            bool result = await DisplayAlert ("", "是否删除收藏", "删除", "取消");
            if (result) {
                ServerState state = await entdirClient.DelCard (this.list[index - 1].id);
                if (state.status == 1) {
                    IsSearch = false;
                    LoadDataByPage (1);
                } else {
                    Acr.UserDialogs.UserDialogs.Instance.Toast (state.error);
                }
                EntdirMain.IsNeedRefresh = true;

            }
        }

        private void onPhoneTapped (object sender, EventArgs args) {
            int index = Convert.ToInt32 ((sender as StackLayout).ClassId);
            // The mobile field may hold several numbers separated by '/'. A single number is
            // dialled directly. Several numbers are passed as an array to a popup for the user to
            // choose from.
            var nums = this.list[index - 1].mobile.Split ('/');

            if (nums.Length == 1) {
                // The LockTools gate stops repeated taps from dialling again. A background task
                // releases the lock after three seconds.
                if (LockTools.IsLock) {
                    LockTools.IsLock = false;
                    Device.OpenUri (new Uri (string.Format ("tel:{0}", nums[0])));
                    System.Threading.Tasks.Task.Run (() => {
                        LockTools.UnLock (TimeSpan.FromSeconds (3));
                    });

                }
            } else if (nums.Length > 1) {
                var page = new CallPopupPage ();
                page.BindingContext = nums;
                base.Navigation.PushPopupAsync (page, true);
            }
        }

        private void onBackTapped (object sender, EventArgs args) {
            // Navigates back only when DelayOperate returns true for this page's back key within a
            // 1000 ms window, so rapid repeated taps do not pop the page more than once.
            if(PageUtility.DelayOperate(pageName+@"back", 1000))
            {
                DS.DSHelper.UmengAnalytics.PageEnd(@"钢企名录收藏搜索页");
                Navigation.PopAsync (true);
            }
        }
        protected override bool OnBackButtonPressed () {
            DS.DSHelper.UmengAnalytics.PageEnd(@"钢企名录收藏搜索页");
            return base.OnBackButtonPressed ();
        }

        /// <summary>
        /// An empty or null key makes no request and shows a prompt instead. Either way, the
        /// refresh spinner is stopped.
        /// </summary>
        private async void LoadDataByPage (int page) {
            string key = SearchKey.Text;
            if (key != null && key.Length > 0) {
                var param = new System.Collections.Generic.Dictionary<string, string> ();

                param.Add (@"search", key);
                param.Add (@"page", @"" + page);
                this.page = page;
                IsLaodData = true;
                // Page 1 clears the list before the request and again after it returns, so rows
                // added in between are dropped.
                if (page == 1) {
                    this.list.Clear ();
                }

                var response = await entdirClient.GetCollCardList (param);
                if (response.status == 1) {
                    if (response.data != null && response.data.Count > 0) {
                        // The scroll handler is detached while rows are added, so rows appearing
                        // during the fill do not start further page loads.
                        listView.ItemAppearing -= ListView_ItemAppearing;
                        if (page == 1) {
                            this.list.Clear ();
                        }
                        int position = 1;
                        foreach (var item in response.data) {
                            // Gives each row its 1-based overall position. For example, the third
                            // row of page 2 gets (2 - 1) * 20 + 3 = 23.
                            item.index = (page - 1) * 20 + position;
                            this.list.Add (item);
                            position++;
                        }
                        listView.ItemAppearing += ListView_ItemAppearing;

                    } else if (this.list.Count > 0) {
                        Acr.UserDialogs.UserDialogs.Instance.Toast (@"没有更多数据");
                    } else if (this.list.Count == 0 && IsSearch) {
                        listView.IsPullToRefreshEnabled = false;
                        Acr.UserDialogs.UserDialogs.Instance.Toast (@"没有找到数据");


                    }
                }
                // The spinner is stopped whatever status the server returns.
                listView.IsRefreshing = false;
            } else {
                Acr.UserDialogs.UserDialogs.Instance.Toast ("请输入关键词");
                listView.IsRefreshing = false;
            }
        }

        public void OnAnimationStarted (bool isPopAnimation) { }

        public void OnAnimationFinished (bool isPopAnimation) { }

        /// <summary>
        /// A long press opens the same delete confirmation as the delete tap.
        /// </summary>
        private void StackLayout_LongPressing (object sender, MR.Gestures.LongPressEventArgs e) {
            int index = Convert.ToInt32 ((sender as StackLayout).ClassId);
            DelArter (index);
        }

    }
}
