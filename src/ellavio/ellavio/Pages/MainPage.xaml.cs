/*
 * Runs the app's four-tab main screen: the constructor builds the news, chat, tool and my views,
 * stacks them in viewLayout with only the news view visible, and starts permission, location and
 * category loading. Tab taps pass through CheckLogin, which can send a chat tap to a login or
 * profile page instead, and then changeView, which toggles visibility and tab styling by index
 * across viewLayout, TabBar, TitleIcons and pageNames. Category data goes from ArticleClient
 * through AllClassCache, which merges it with the cached recommended and self lists before binding
 * it to the news view. Push, login, logout and circle-switch notifications either reset push tags
 * or open news pages, and the public statics Latitude, Longitude and ThisPage are written by this
 * page.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Geolocator.Abstractions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using ellavio.DS;
using ellavio.Pages.Chat;
using ellavio.Logic.Chat;
using ellavio.Logic;
using ellavio.Logic.Api;
using ellavio.DS.DSHelper;
using ellavio.Pages.RegLogin;
using ellavio.Logic.news;
using ellavio.Model;
using System.Threading.Tasks;
using ellavio.Model.Massage;
using ellavio.Model.Network;
using ellavio.Model.View;
using ellavio.Pages.News;
using System.Linq;
using ellavio.Pages.My;
using ellavio.Logic.Tool;
using Newtonsoft.Json;
namespace ellavio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// The four tab views, created once in the constructor and added to viewLayout in this
        /// order; changeView depends on that order matching the TabBar children.
        /// </summary>
        News.NewsView newsView;
        Chat.ChatView chatView;
        tool.ToolMain toolView;
        My.MyView myView;

        /// <summary>
        /// Default coordinates that stay in use until GetLocation receives a position; being public
        /// statics, every reader sees the new values once one arrives.
        /// </summary>
        public static double Latitude = 34.265806;
        public static double Longitude = 108.953389;
        /// <summary>
        /// Screen size is read once, when the type is first initialized, not per page.
        /// </summary>
        public static double ScreenWidth = ScreenUtility.GetDPS();
        public static double ScreenHight = ScreenUtility.GetHeightDPS();
        private List<DataTemplate> dts;

        /// <summary>
        /// Index 0 is the selected tab's text color, index 1 the unselected one.
        /// </summary>
        Color[] TitleFontColors = new Color[] {
            Color.FromHex("#4BC1D2"),
            Color.FromHex("#5C5C5C")
        };

        /// <summary>
        /// One pair per tab in tab order; within a pair, index 0 is the highlighted icon and index
        /// 1 the normal one, as changeView reads them.
        /// </summary>
        ImageSource[][] TitleIcons = {
            new ImageSource[]
            {
                ImageSource.FromFile("hot_hover.png"),
                ImageSource.FromFile("hot.png")
            },
            new ImageSource[]
            {
                ImageSource.FromFile("coterie_hover.png"),
                ImageSource.FromFile("coterie.png")
            },
            new ImageSource[]
            {
                ImageSource.FromFile("tool_hover.png"),
                ImageSource.FromFile("tool.png")
            },
            new ImageSource[]
            {
                ImageSource.FromFile("my_hover.png"),
                ImageSource.FromFile("my.png")
            }
        };

        /// <summary>
        /// Names given to the analytics start and end calls, indexed like the tabs.
        /// </summary>
        string[] pageNames = new string[] {
            "NewsIndex",
            "ChatIndex",
            "ToolIndex",
            "MyIndex"
        };

        /// <summary>
        /// Holds the most recently constructed MainPage.
        /// </summary>
        public static Page ThisPage = null;

        /// <summary>
        /// 消息通知 ===》 打开聊天
        /// </summary>
        public const string OpenChatComplated = "OpenChatComplated";

        /// <summary>
        /// 消息通知 ===》 地址改变
        /// </summary>
        public const string LocationChange = "LocationChange";

        /// <summary>
        /// 消息通知 ===》刷新首页
        /// </summary>
        public const string RefreshHomeList = "RefreshHomeList";

        /// <summary>
        /// Time of the last RefreshHomeList send; the tap handlers compare it with
        /// TimeUtility.GetTimeStamp to send at most one refresh per 3000-unit window.
        /// </summary>
        long LastSendRefreshTime = 0L;

        /// <summary>
        /// 消息通知 ===》 聊天页面列表刷新
        /// </summary>
        public const string ChatViewListRefreshComplated = "ChatViewListRefreshComplated";

        /// <summary>
        /// All four views are added before anything indexes viewLayout.Children, and each starts
        /// hidden so that only newsView shows once setup is done.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            ThisPage = this;
            NavigationPage.SetHasNavigationBar(this, false);

            GM.App_ReceivePushData.Sub(this, ClickPushMessed);


            // On iOS the status bar spacer gets a fixed height of 20.
            if (Device.RuntimePlatform == Device.iOS)
            {

                statusbarLayout.HeightRequest = 20;
            }

            newsView = new News.NewsView
            {
                IsVisible = false
            };
            chatView = new Chat.ChatView
            {
                IsVisible = false
            };
            toolView = new tool.ToolMain
            {
                IsVisible = false
            };
            myView = new My.MyView
            {
                IsVisible = false
            };

            viewLayout.Children.Add(newsView);
            viewLayout.Children.Add(chatView);
            viewLayout.Children.Add(toolView);
            viewLayout.Children.Add(myView);

            newsView.IsVisible = true;

            // Analytics for the first page starts here because changeView is not called at
            // startup.
            UmengAnalytics.PageStart(pageNames[0]);

            // Not awaited, so the constructor returns while permissions, location and categories
            // are still loading.
            LoadNewsData();

            // Switches the chat view's inner tab, then shows tab 1 directly, without going through
            // CheckLogin.
            GM.SwichChatTab.Sub(this, (sender, index) =>
            {
                chatView.SwichTab(index);
                changeView(1);
            });

            GM.Logout.Sub(this, LogoutCallBack);

            GM.App_OnStart.Sub(this, async (obj) =>
            {

                Push.AddTags("语音");
            });


            // A category list sent from EditLabelPopup replaces the news view's categories through
            // UpdateNewsClassed.
            MessagingCenter.Subscribe<ellavio.Pages.News.EditLabelPopup, List<ClassItem>>(
                this, 
                "UpdateNewsClass",
                UpdateNewsClassed
                );
            GM.Login.Sub(this, LoginCallBack);
  
            MessagingCenter.Subscribe<MyCoterie>(this, "SwitchCircleComplated", SwitchCircleed);
            GM.PerfectInfo.Sub(this, LoginDataStorageed);
            MessagingCenter.Subscribe<HomeList>(this,"Rebinddata",Rebinddataed);

            // 修补外框大小
            if (Device.RuntimePlatform == Device.iOS)
            {

                lablenumber.WidthRequest = 14;
            }
        }

        /// <summary>
        /// Touches the badge only inside BeginInvokeOnMainThread. A count of zero hides the dot;
        /// above 99 the label shows two dots, so 150 shows ".." while 42 shows "42".
        /// </summary>
        void RefreshChatNumber(object sender, int num)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lablenumber.BackgroundColor = Color.Red;
                if (num == 0)
                {
                    reddot.IsVisible = false;
                    return;
                }
                else if (num > 99)
                {
                    lablenumber.HorizontalTextAlignment = TextAlignment.Center;
                    lablenumber.Text = "..";
                }
                else
                {
                    lablenumber.HorizontalTextAlignment = TextAlignment.Center;
                    lablenumber.Text = num.ToString();
                }
                reddot.ForceLayout();
                reddot.IsVisible = true;
            });


        }

        /// <summary>
        /// Fetches all categories again and rebinds them through the same merge that startup uses.
        /// </summary>
        async void Rebinddataed(HomeList obj)
        {
            ArticleClient articleClient = new ArticleClient();
            ClassLoad cl = await articleClient.GetAllClass();
            AllClassCache(cl);

        }
        async Task GetLocation()
        {
            // A null position leaves the previous coordinates in place.
            var position = await LocationUtility.GetLoction(true, 10);
            if (position != null)
            {
                Latitude = position.Latitude;
                Longitude = position.Longitude;

            }
        }


        private void UpdateNewsClassed(EditLabelPopup arg1, List<ClassItem> list)
        {
            // A null or empty list is ignored, so the current categories stay bound.
            if (list != null && list.Count > 0)
            {
                newsView.BindingContext = list;
            }
        }

        // 登陆完成
        private void LoginDataStorageed(object sender)
        {
            SetTages();
            // 上传圈子id
        }



        private void SwitchCircleed(MyCoterie mc)
        {
            SetTages();
        }

        //退出登陆
        private void LogoutCallBack(object obj)
        {
            // On logout the push tags shrink to the single fixed tag, and the tool quote and news
            // detail caches are cleared.
            Push.SetTags("语音");
            new ToolDataCache().ClearQuote();
            new NewsDataCache().ClearNewsDetailCache();
        }

        private async void LoginCallBack(object obj)
        {
            Console.WriteLine("登陆完成消息被触发");
            await SetTages();
        }

        /// <summary>
        /// Builds the tag array in this order: server tags, then the user's circle ids, then the
        /// fixed tag last. For example, 2 tags and 3 circles give an array of 6 with the fixed tag
        /// at index 5. Any exception, including a null tags or circleuser array, is caught and the
        /// tags are left unchanged.
        /// </summary>
        private async Task SetTages()
        {

            try
            {
                var tags = await new CircleClient().GetUserTag();
                var circles = ChatCache.user.circleuser;

                var tagsarr = new string[tags.Length + circles.Length + 1];

                for (var i = 0; i < tags.Length; i++)
                {
                    tagsarr[i] = tags[i];
                }
                for (var i = 0; i < circles.Length; i++)
                {
                    tagsarr[tags.Length + i] = circles[i].ToString();
                }
                // 语音Tag
                tagsarr[tagsarr.Length - 1] = "语音";
                Push.SetTags(tagsarr);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Branches on the payload's "type": "msg" does nothing here, while "news" picks a page by
        /// "isimg" (2 opens the image gallery, 3 the voice player, anything else the default
        /// article page), each bound to a NewsListItem that carries only the aid.
        /// </summary>
        private void ClickPushMessed(object sender, PushData pd)
        {
            var extradata = pd.ExtraData;
            var type = extradata["type"].ToString();

            if (type == "msg")
            {


            }
            else if (type == "news")
            {
                var isimg = extradata.Value<int>("isimg");
                var aid = extradata.Value<int>("aid");

                if (isimg == 2)
                {
                    // 打开图集
                    News.NewsPage.NewsImgs np = new News.NewsPage.NewsImgs();

                    np.BindingContext = new NewsBindContentModel
                    {
                        item = new NewsListItem
                        {
                            id = aid
                        }
                    };

                    Navigation.PushAsync(np);

                }
                else if (isimg == 3)
                {
                    // 打开语音播放器
                    var playlist = new List<NewsListItem>();

                    // The pushed item goes first and cached voice items follow it, so position 0
                    // points at the pushed item.
                    playlist.Add(new NewsListItem
                    {
                        id = aid
                    });
                    var flist = new NewsDataCache().GetVoiceOrTujiClass("voice");
                    if (flist != null && flist.Count > 0)
                    {
                        playlist.AddRange(flist);

                    }
                    News.NewsPage.VoiceDetailPage vp = new News.NewsPage.VoiceDetailPage();

                    vp.BindingContext = new ViocePlayList
                    {
                        position = 0,
                        list = playlist
                    };

                    PageUtility.FindPage(this).Navigation.PushAsync(vp);
                }
                else
                {
                    // 打开新闻
                    News.NewsPage.DefaultPage dp = new News.NewsPage.DefaultPage();

                    dp.BindingContext = new NewsBindContentModel
                    {
                        item = new NewsListItem
                        {
                            id = aid
                        },
                        tid = 0
                    };
                    Navigation.PushAsync(dp);

                }
            }
        }




        /// <summary>
        /// The count subscription exists only while the page is showing; OnDisappearing removes it,
        /// so counts sent while the page is hidden leave the badge as it was.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();


            GM.Chat_RefreshNumberCount.Sub(this, (sender, num) => RefreshChatNumber(sender, num));

            // A user id of 0 hides the dot whatever the last count was.
            if (UserInfo.GetUserId() == 0)
            {
                reddot.IsVisible = false;
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GM.Chat_RefreshNumberCount.Unsub(this);
        }

        public void Dispose(bool disposing)
        {
        }


        /// <summary>
        /// Permission and location failures are caught, so category loading still runs, using the
        /// default coordinates if no fix was obtained.
        /// </summary>
        async Task LoadNewsData()
        {

            try
            {
                await AndroidRequestPermissions();
                await GetLocation();

            }
            catch (Exception e)
            {

            }

            var articleClient = new ArticleClient();
            // 获取全部类别缓存
            ClassLoad cl = await articleClient.GetAllClass();

            AllClassCache(cl);
        }

        /// <summary>
        /// 申请应用用到的权限: 定位、存储(图片、语音)、相机、麦克风(语音消息)
        /// </summary>
        Task AndroidRequestPermissions()
        {
            return PermissionUtility.RequestPermissions(
                Plugin.Permissions.Abstractions.Permission.Location,
                Plugin.Permissions.Abstractions.Permission.Storage,
                Plugin.Permissions.Abstractions.Permission.Camera,
                Plugin.Permissions.Abstractions.Permission.Microphone);
        }

        /// <summary>
        /// With a successful, non-empty response: when there is no recommended cache, the full
        /// server list is bound, with ordernum values taken from the self cache if one exists; when
        /// a recommended cache exists, only server categories not in it are bound, again with self
        /// ordernum values. The server list is then cached as AllClass. Any other response falls
        /// back to SelfClass, then AllClass, then an alert.
        /// </summary>
        async void AllClassCache(ClassLoad classLoad)
        {
            if (classLoad != null && classLoad.status == 1 && classLoad.data != null && classLoad.data.Count > 0)
            {
                var dic = new NewsDataCache();

                var recommend = dic.GetAllClass("RecommandClass");
                var self = dic.GetAllClass("SelfClass");

                if (recommend == null)
                {
                    if (self == null)
                    {
                        newsView.BindingContext = classLoad.data;

                    }
                    else
                    {
                        // Maps category id to the user's saved ordernum.
                        var dix = new Dictionary<int, int>();
                        for (var i = 0; i < self.Count; i++)
                        {

                            dix.Add(self[i].id, self[i].ordernum);
                        }

                        // A server id missing from the map throws out of the loop. For ids [1,5,7]
                        // with 1 and 5 saved, 1 and 5 get their saved values and 7 keeps the
                        // server value.
                        try
                        {
                            for (int i = 0; i < classLoad.data.Count; i++)
                            {

                                classLoad.data[i].ordernum = dix[classLoad.data[i].id];

                            }
                        }
                        catch (Exception ex)
                        {


                        }


                        newsView.BindingContext = classLoad.data;
                    }

                }
                else
                {
                    Dictionary<int, int> dic2 = new Dictionary<int, int>();



                    // Except compares items with ClassItemComparer and returns the same ClassItem
                    // objects, so the ordernum changes below also appear in classLoad.data, which
                    // is cached afterwards.
                    var d3 = classLoad.data.Except(recommend, new ClassItemComparer()).ToList<ClassItem>();
                    if (self != null)
                    {
                        for (var i = 0; i < self.Count; i++)
                        {

                            dic2.Add(self[i].id, self[i].ordernum);
                        }

                        // As above, the first id missing from dic2 ends the loop, and items from
                        // there on keep their server ordernum.
                        try
                        {
                            for (int i = 0; i < d3.Count; i++)
                            {

                                d3[i].ordernum = dic2[d3[i].id];

                            }
                        }
                        catch (Exception ex)
                        {


                        }
                    }



                    newsView.BindingContext = d3;
                }
                // 缓存
                dic.SaveAllClass(classLoad.data, "AllClass");
            }
            else
            {
                // 获取缓存
                var dic = new NewsDataCache().GetAllClass("SelfClass");
                if (dic != null && dic.Count > 0)
                {
                    newsView.BindingContext = dic;
                }
                else
                {

                    dic = new NewsDataCache().GetAllClass("AllClass");
                    if (dic != null)
                    {
                        newsView.BindingContext = dic;
                    }
                    else if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
                    {
                        // With no network, the alert is shown and not awaited, and no retry is
                        // offered.
                        DisplayAlert("Please open your mobile network", "请打开手机网络", "确定");
                    }
                    else
                    {


                        // Retrying reruns LoadNewsData in full, so permissions and location are
                        // requested again before the fetch.
                        if (await DisplayAlert("Connection Failed", "访问服务器失败", "尝试刷新(Try Connect)", "取消(Cancel)"))
                        {
                            LoadNewsData();

                        }
                    }

                }
            }
        }

        private void MyCarousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The tab index comes from the tapped layout's BindingContext. A true result from
        /// CheckLogin means another page was opened instead, so the tab does not change.
        /// </summary>
        private void TabTapped(object sender, EventArgs e)
        {
            int index = Convert.ToInt32(((AbsoluteLayout)sender).BindingContext);
            if (CheckLogin(index))
                return;

            changeView(index);

            // 冒泡点
            var now = TimeUtility.GetTimeStamp();
            // Only the news tab sends a refresh. With the last send at 10000, a tap at 12500 sends
            // nothing, while a tap at 13500 sends and stores 13500.
            if (index == 0 && now - LastSendRefreshTime > 3000)
            {
                LastSendRefreshTime = now;
                MessagingCenter.Send(this, RefreshHomeList);
            }
        }

        /// <summary>
        /// Works like TabTapped, but reads the index from chatLayout's BindingContext whatever the
        /// sender is.
        /// </summary>
        private void CoterieTapped(object sender, EventArgs e)
        {

            int index = Convert.ToInt32(chatLayout.BindingContext);

            if (CheckLogin(index))
                return;

            changeView(index);
            // 冒泡点
            var now = TimeUtility.GetTimeStamp();
            if (index == 0 && now - LastSendRefreshTime > 3000)
            {
                LastSendRefreshTime = now;
                MessagingCenter.Send(this, RefreshHomeList);
            }
        }

        
        /// <summary>
        /// Only index 1 is gated. With no mobile number it opens Login, and with no circles it
        /// opens PerfectInfo bound to an empty string; both cases return true. Each page is pushed
        /// only when OpenPageVerification returns true for its name. Otherwise it sends
        /// ChatViewListRefreshComplated, resets the chat view to its first inner tab and returns
        /// false.
        /// </summary>
        private bool CheckLogin(int index)
        {


            if (index == 1)
            {

                if (string.IsNullOrEmpty(ChatCache.user.mobile))
                {
                    if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Login"))
                    {
                        Navigation.PushAsync(new Login());
                    }
                    return true;

                }
                if (ChatCache.user.circleuser == null || ChatCache.user.circleuser.Length == 0)
                {
                    if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.PerfectInfo"))
                    {
                        var pf = new PerfectInfo();
                        pf.BindingContext = "";
                        Navigation.PushAsync(pf);
                    }
                    return true;

                }
                MessagingCenter.Send(this, ChatViewListRefreshComplated);

                chatView.SwichTab(0);
            }

            return false;
        }

        /// <summary>
        /// Uses one index into viewLayout, TabBar, TitleIcons and pageNames, so all four must match
        /// in count and order. Each TabBar child must hold an Image at child 0 and a Label at child
        /// 1.
        /// </summary>
        private void changeView(int index)
        {
            for (int i = 0; i < viewLayout.Children.Count; i++)
            {
                View v = viewLayout.Children[i];
                AbsoluteLayout al = (AbsoluteLayout)TabBar.Children[i];
                Label label = (Label)al.Children[1];
                Image image = (Image)al.Children[0];
                if (i == index)
                {

                    v.IsVisible = true;

                    // 修改图标和字体颜色
                    label.TextColor = TitleFontColors[0];
                    image.Source = TitleIcons[i][0];

                    UmengAnalytics.PageStart(pageNames[i]);
                }
                else
                {

                    // Analytics end is sent only for the view that was visible, so hidden tabs do
                    // not produce end events.
                    if (v.IsVisible)
                    {

                        UmengAnalytics.PageEnd(pageNames[i]);
                    }

                    v.IsVisible = false;
                    label.TextColor = TitleFontColors[1];
                    image.Source = TitleIcons[i][1];

                }
            }

        }
    }
}
