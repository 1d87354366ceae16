/*
 * Shows one conversation, either with a user or a group, given by the ChatIndex set as
 * BindingContext. It loads the history, pages back through older messages, and appends live
 * messages from the GM.Chat_NewMessage channel. It sends text with emoji, voice recordings and
 * images, and plays voice messages one after another. Setting the BindingContext triggers the
 * load: toolbar, then message list, then the live-message subscription. OnAppearing builds the
 * title from ChatData, so the context must be set before the page appears. cmlist, isInitList and
 * playing are shared across these paths, and a static weak-reference cache holds sender profiles
 * for the message cells.
 */
using FormsControls.Base;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using Acr.UserDialogs;
using ellavio.Model.Massage;
using ellavio.Model.DB;
using ellavio.Template;
using ellavio.Logic.Utility;
using ellavio.Logic.Chat;

namespace ellavio.Pages.Chat
{
    using Plugin.MediaManager;
    using Plugin.MediaManager.Abstractions;
    using Plugin.MediaManager.Abstractions.EventArguments;
    using ellavio.Logic.Utility;
    using ellavio.Common.Dialogs;
    using ellavio.Model.Local;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Chat : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Written into MemoryCacheUtility.SelectImagePageName so the shared "ImagesSelected"
        /// handler knows this page asked for the pictures.
        /// </summary>
        public const string pageName = "ellavio.Pages.Chat.Chat";

        /// <summary>
        /// Slides the page in from the bottom with a short animation, through the FormsControls
        /// IAnimationPage contract.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };

        public const string OpenChatComplated = "OpenChatComplated";
        public const string CloseChatComplated = "CloseChatComplated";
        /// <summary>
        /// The collection bound to chatList, kept in ascending Id order. It is locked while items
        /// are inserted, added or removed. InitListData replaces it with a new instance and rebinds
        /// it.
        /// </summary>
        ObservableCollection<ChatMessage> cmlist = new ObservableCollection<ChatMessage>();
        ChatIndex ChatData;
        string nickName = "";
        /// <summary>
        /// The signed-in user's id, read from ChatCache in the constructor. It decides which
        /// private messages belong here and which messages may be revoked.
        /// </summary>
        int uid;
        /// <summary>
        /// Set while a text send is awaited, so a second tap or Enter key cannot send the same text
        /// twice.
        /// </summary>
        bool Sending;
        /// <summary>
        /// True while the first load or an InitNewData fetch is running. NewMessage waits until it
        /// is false, and the two loaders skip their work while it is set.
        /// </summary>
        bool isInitList;
        /// <summary>
        /// Set when the record button is pressed; Audio_TouchUp takes the message length in seconds
        /// from it.
        /// </summary>
        DateTime recordStart = DateTime.MinValue;
        bool isRecording;
        /// <summary>
        /// Returns null when the id was never cached or when the referenced ChatUser has already
        /// been garbage collected.
        /// </summary>
        public static ChatUser GetUserCache(int id)
        {
            if (!_UserCache.ContainsKey(id))
            {
                return null;
            }
            WeakReference<ChatUser> wr = _UserCache[id];
            ChatUser result = null;
            if (wr.TryGetTarget(out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Entries are weak references, so the cache never keeps a ChatUser alive by itself. A null
        /// argument is ignored.
        /// </summary>
        public static void SetUserCache(ChatUser cu)
        {
            if (cu == null)
            {
                return;
            }
            if (_UserCache.ContainsKey(cu.Id))
            {
                // A key can map to a null reference; in that case a new WeakReference is stored
                // instead of calling SetTarget on null.
                if (_UserCache[cu.Id] == null)
                {
                    _UserCache[cu.Id] = new WeakReference<ChatUser>(cu);
                }
                else
                {
                    // Reuses the existing WeakReference and points it at the newer profile object.
                    _UserCache[cu.Id].SetTarget(cu);
                }
            }
            else
            {
                _UserCache[cu.Id] = new WeakReference<ChatUser>(cu);
            }
        }
        /// <summary>
        /// Ensures the sender of a message has a cached profile before the message is shown.
        /// Sources are tried in order: GetUserInfo, then the User carried on the message, then
        /// GetFullUserInfo. A Source of 0 is skipped, and nothing is cached if all three return
        /// null.
        /// </summary>
        public static async Task InitUserCache(ChatMessage cm)
        {
            int uid = cm.Source;
            if (uid == 0)
            {
                return;
            }
            var cu = GetUserCache(uid);
            if (cu == null)
            {
                cu = await NewChatClient.GetUserInfo(uid);
                if (cu == null)
                {
                    cu = cm.User;
                }
                if (cu == null)
                {
                    //  群组匿名消息, 或者群组解散? 去数据库拉取.
                    cu = await NewChatClient.GetFullUserInfo(uid);
                }
                if (cu != null)
                {
                    SetUserCache(cu);
                }
            }
        }

        public Chat()
        {
            InitializeComponent();

            // The template selector receives the signed-in user's id so it can choose each message
            // cell's template.
            chatList.ItemTemplate = new ChatCellDataTemplateSelector(ChatCache.user.id);
            uid = ChatCache.user.id;

            chatList.Refreshing += ChatList_Refreshing;

            // Drops any subscriptions this instance holds on the four GM/Play channels before new
            // ones are added below.
            CancelListening();
            // Subscribe and unsubscribe both use Application.Current as the subscriber key. This
            // removes the handler registered by any earlier Chat page, so only the newest page
            // reacts to the images selected.
            MessagingCenter.Unsubscribe<Application, List<string>>(Application.Current, "ImagesSelected");
            MessagingCenter.Subscribe<Application, List<string>>(Application.Current, "ImagesSelected", (sender, images) =>
            {
                if (MemoryCacheUtility.SelectImagePageName == pageName)
                {
                    //如果挑选的图片页面是当前页面的话,才处理.
                    SendImage(images);
                }
            });

            // Android-only sizing: reads the screen height in pixels and converts it to
            // device-independent units. For example, 1920 px at density 3 gives (1920 - 0.5) / 3 =
            // 639.8, truncated to 639. The layout then requests 639 - 54 = 585.
            var act = Forms.Context as Android.App.Activity;
            Android.Util.DisplayMetrics dm = new Android.Util.DisplayMetrics();
            act.WindowManager.DefaultDisplay.GetMetrics(dm);
            var height1 = dm.HeightPixels;
            float density = dm.Density;
            int height = (int)((height1 - 0.5f) / density);
            mainLayout.HeightRequest = height - 54;

            // Focusing the entry hides the emoji panel. After a 200 ms delay it scrolls to the
            // newest message on the main thread, so the latest message is shown above the
            // keyboard.
            econtent.Focused += (object sender, FocusEventArgs e) =>
            {
                emojiTab.IsVisible = false;
                if (cmlist.Count > 0)
                {
                    Task.Delay(200).ContinueWith((t) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            chatList.ScrollTo(cmlist.Last(), ScrollToPosition.End, false);
                        });
                    });
                }
            };
            // _KeyboardType records the input mode for OnAppearing on iOS: 1 means keyboard, 2
            // means emoji panel, 0 means neither.
            econtent.Focused += (object sender, FocusEventArgs e) =>
            {
                _KeyboardType = 1;
            };
            econtent.Unfocused += (object sender, FocusEventArgs e) =>
            {
                // On iOS the value is kept on unfocus, so returning to the page can restore the
                // keyboard.
                if (Device.RuntimePlatform != Device.iOS)
                {
                    _KeyboardType = 0;
                }
            };
            // Caps the entry's growth as it wraps lines: 60 units high, or 100 on Android. Once
            // the height passes the cap, HeightRequest pins it there.
            econtent.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                var height11 = 60;
                if (Device.RuntimePlatform == Device.Android)
                { height11 = 100; }


                if (econtent.Height > height11)
                {
                    econtent.HeightRequest = height11;
                }
            };

            audio.TouchDown += Audio_TouchDown;
            audio.TouchUp += Audio_TouchUp;

            // PlayEvent carries the id of the voice message a cell wants to play; PlayMessage
            // toggles or starts playback.
            PlayEvent.Sub(this, PlayMessage);  //  设置要播放的语音

            CrossMediaManager.Current.VolumeManager.CurrentVolume = 1;
            chatList.ItemTapped += ChatList_ItemTapped;
            // Playback stops when the app goes to sleep.
            GM.App_OnSleep.Sub(this, (sender) =>
            {
                StopPlay();
            });

            // Chat_GetOMend triggers a fetch of messages newer than the last one in the list.
            GM.Chat_GetOMend.Sub(this, (sender) =>
            {
                InitNewData();
            });
            // Runs off the UI thread, so the constructor returns without waiting for the toolbar
            // and analytics setup.
            Task.Run(InitPage);
        }

        async Task InitPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            DSHelper.UmengAnalytics.PageStart("聊天详情页");

            if (Device.RuntimePlatform == Device.iOS)
            {
                emojiTab.RowSpacing = 15;
                emojiTab.Padding = new Thickness(0, 10, 0, 20);
            }
        }

        private void ChatList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so tapping the same cell again raises ItemTapped again. It also
            // closes the emoji panel and keyboard and resets the input mode to 0.
            chatList.SelectedItem = null;
            if (emojiTab.IsVisible)
            {
                emojiTab.IsVisible = false;
            }
            econtent.Unfocus();
            _KeyboardType = 0;
        }

        /// <summary>
        /// Plays or stops one voice message. An id of 0 stops playback. Tapping the message that is
        /// already playing stops it and clears playing. Any other id is looked up among the audio
        /// messages, and its content "seconds,url" is split so index 1 is played.
        /// </summary>
        async void PlayMessage(object sender, int messageId)
        {
            // A page with no Parent has been removed from navigation, so the request is ignored.
            if (Parent == null)
            {
                return;
            }
            if (messageId == 0)
            {
                await CrossMediaManager.Current.Stop();
            }
            if (cmlist.Count == 0)
            {
                return;
            }
            //查看当前是不是正在播放这条数据.
            if (playing == messageId)
            {
                await CrossMediaManager.Current.Stop();
                playing = default(int);
                return;
            }
            // Only a Chat_Audio message with exactly this id qualifies. If none is found, playing
            // is cleared and nothing starts.
            var cm = cmlist.Where(c => c.ContentType == ContentType.Chat_Audio && c.Id == messageId).OrderBy(c => c.Id).FirstOrDefault();
            if (cm == null)
            {
                playing = default(int);
            }
            else
            {
                playing = cm.Id;
                // PlayingEvent tells listeners which message is now playing.
                PlayingEvent.Send(playing);
                var content = cm.Content.Split(',');
                var media = content[1];
                playUrl(media);

            }
        }


        /// <summary>
        /// Continues playback with the next voice message: the audio message with the smallest Id
        /// above the current one. Messages from the same conversation therefore play in order. When
        /// none is left, playing is reset and the media queue is cleared.
        /// </summary>
        async void PlayNext()
        {
            // Nothing follows if playback was stopped (playing is 0) or the list is empty.
            if (cmlist.Count == 0 || playing == default(int))
            {
                return;
            }
            try
            {
                await CrossMediaManager.Current.Stop();
            }
            catch (Exception ex) { }

            var cm = cmlist.Where(c => c.ContentType == ContentType.Chat_Audio && c.Id > playing).OrderBy(c => c.Id).FirstOrDefault();

            if (cm == null)
            {
                playing = default(int);
                try
                {
                    CrossMediaManager.Current.MediaQueue.Clear();
                }
                catch (Exception ex) { }
            }
            else
            {
                playing = cm.Id;
                PlayingEvent.Send(playing);
                var content = cm.Content.Split(',');
                var media = content[1];
                playUrl(media);
            }
        }


        void playUrl(string url)
        {
            CrossMediaManager.Current.Play(url);
        }


        /// <summary>
        /// Clears playing before Stop, so the MediaFinished event raised by stopping does not
        /// advance to the next message in PlayNext.
        /// </summary>
        void StopPlay()
        {
            if (cmlist.Count == 0 || playing == default(int))
            {
                return;
            }
            playing = default(int);
            CrossMediaManager.Current.Stop();
        }
        /// <summary>
        /// Runs on the media manager's finish event, attached in OnAppearing. It only advances
        /// while this page is attached and visible.
        /// </summary>
        private void Current_MediaFinished(object sender, MediaFinishedEventArgs e)
        {

            if (Parent == null || !IsVisible)
            {
                return;
            }
            PlayNext();
        }

        /// <summary>
        /// A failed track is treated like a finished one, so playback skips to the next voice
        /// message rather than stopping.
        /// </summary>
        private void Current_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            if (Parent == null || !IsVisible)
            {
                return;
            }
            PlayNext();
        }

        private void ChatList_Refreshing(object sender, EventArgs e)
        {
            AsyncPullData();
        }

        /// <summary>
        /// Loads the page of messages older than the first one shown; an empty list passes 0. An
        /// empty result clears the header hint. Otherwise revokes inside the new page are applied,
        /// and the messages are inserted at index 0 from last to first, keeping ascending order.
        /// For example, [A, B, C] is inserted as C, then B, then A. The list then scrolls back to
        /// the message that was first before, so the reader keeps their place.
        /// </summary>
        async Task AsyncPullData()
        {
            chatList.IsRefreshing = true;
            List<ChatMessage> list = await NewChatClient.GetChatData(ChatData.Id, (ChatMessageType)ChatData.Type, cmlist.Count == 0 ? 0 : cmlist[0].Id);
            if (list.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    headerLabel.Text = "";
                });
            }
            else
            {
                // Captured before the insert, because cmlist[0] changes once older messages are
                // added in front.
                var firstcm = cmlist[0];
                await Task.Delay(TimeSpan.FromMilliseconds(500));
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].ContentType == ContentType.Chat_Revoke)
                    {
                        RevokeMsg(list[i], list);
                    }
                }
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var cm = list[i];
                    await InitUserCache(cm);
                    lock (cmlist)
                    {
                        cmlist.Insert(0, cm);
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        chatList.ScrollTo(firstcm, ScrollToPosition.Start, false);
                    }
                    catch (Exception ex) { }
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                chatList.IsRefreshing = false;
            });
        }

        /// <summary>
        /// Handles a live message from GM.Chat_NewMessage. It polls every 100 ms until ChatData is
        /// set and no load is running, so it cannot interleave with InitListData or InitNewData.
        /// Messages of another type, or for another conversation, are dropped.
        /// </summary>
        async void NewMessage(object sender, ChatMessage cm)
        {
            //先判定是否初始化了.
            while (true)
            {
                if (ChatData != null && !isInitList)
                {
                    break;
                }
                else
                {
                    Console.WriteLine("goto等待.1.");
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                }
            }
            if ((int)ChatData.Type != (int)cm.MessageType)
            {
                return;
            }
            switch (cm.MessageType)
            {
                case ChatMessageType.UserMessage:
                    // A private message belongs here when the peer sent it, or when the signed-in
                    // user sent it to the peer. Both cases then continue into the shared handling
                    // under SystemMessage.
                    if (ChatData.Id != cm.Source && (cm.Source != uid || ChatData.Id != cm.Target))
                    {
                        return;
                    }
                    goto case ChatMessageType.SystemMessage;
                case ChatMessageType.GroupMessage:
                    // A group message belongs here only when its target is this group.
                    if (ChatData.Id != cm.Target)
                    {
                        return;
                    }
                    goto case ChatMessageType.SystemMessage;
                // System messages have no id check beyond the type match above. A revoke notice
                // replaces the revoked message; anything else gets its sender cached and is
                // appended.
                case ChatMessageType.SystemMessage:
                    if (cm.ContentType == ContentType.Chat_Revoke)
                    {
                        RevokeMsg(cm, cmlist);
                    }
                    else
                    {
                        await InitUserCache(cm);
                        lock (cmlist)
                        {
                            cmlist.Add(cm);
                        }
                    }
                    // The scroll runs once, 600 ms later, because the timer callback returns
                    // false. The ScrollTo is wrapped in try because the message may no longer be
                    // in the list.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(600), () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                chatList.ScrollTo(cm, ScrollToPosition.End, true);
                            }
                            catch (Exception ex) { }
                        });
                        return false;
                    });
                    break;
            }



        }

        protected override void OnAppearing()
        {
            // Marks this page as the one that asked for the image picker and registers it as the
            // open chat page on App.
            MemoryCacheUtility.SelectImagePageName = pageName;
            App.openChatPage = this;

            // Removing the handlers before adding them keeps exactly one subscription, however
            // many times the page appears.
            CrossMediaManager.Current.MediaFinished -= Current_MediaFinished;
            CrossMediaManager.Current.MediaFailed -= Current_MediaFailed;
            CrossMediaManager.Current.MediaFinished += Current_MediaFinished;
            CrossMediaManager.Current.MediaFailed += Current_MediaFailed;
            // On iOS the input mode saved in _KeyboardType is restored: the keyboard is refocused
            // with a scroll to the end (1), or the emoji panel is reopened (2).
            if (Device.RuntimePlatform == Device.iOS)
            {
                switch (_KeyboardType)
                {
                    case 1:
                        econtent.Focus();
                        if (cmlist.Count > 0)
                        {
                            Task.Delay(200).ContinueWith((_) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    chatList.ScrollTo(cmlist.Last(), ScrollToPosition.End, false);
                                });
                            });
                        }
                        break;
                    case 2:
                        econtent.Unfocus();
                        emojiTab.IsVisible = true;
                        break;
                }
            }

            InitTitle();
        }
        /// <summary>
        /// Sets the page title. For a private chat it is the peer's nick or name, looked up first
        /// with GetUserInfo, then GetFullUserInfo. For a group it is the group name, cut to 8
        /// characters plus "...", followed by the member number in parentheses. For example, a
        /// 10-character name with number 12 becomes the first 8 characters + "...(12)".
        /// </summary>
        async void InitTitle()
        {
            if (ChatData.Type == ChatIndexType.User)
            {
                var u = await NewChatClient.GetUserInfo(ChatData.Id);
                if (u == null)
                {
                    u = await NewChatClient.GetFullUserInfo(ChatData.Id);
                }
                if (u == null)
                {
                    return;
                }
                nickName = u.GetNickOrName();
                Title = nickName;
            }
            else
            {
                // A missing group shows an alert asking the user to log in again and leaves the
                // title unchanged.
                var g = await NewChatClient.GetGroupInfo(ChatData.Id);
                if (g == null)
                {
                    UserDialogs.Instance.Alert("本地群组数据异常,请重新登录.", null, "确定");
                    return;
                }
                var cutname = g.Name;
                cutname = cutname.Length > 8 ? cutname.Substring(0, 8) + "..." : cutname;
                cutname = cutname + "(" + g.Number + ")";
                Title = cutname;
            }
        }

        /// <summary>
        /// Runs when a ChatIndex is bound. It resets the list, caches the peer's full profile for
        /// private chats, and adds the toolbar button. It then starts the list load without
        /// awaiting it. A context that is not a ChatIndex leaves the page untouched.
        /// </summary>
        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChatData = BindingContext as ChatIndex;
            if (ChatData == null)
            {
                return;
            }
            lock (cmlist)
            {
                cmlist.Clear();
            }
            chatList.ItemsSource = cmlist;

            if (ChatData.Type == ChatIndexType.User)
            {
                var cu = await NewChatClient.GetFullUserInfo(ChatData.Id);
                SetUserCache(cu);
            }

            await InitWindowData();

            //  初始化数据
            InitListData();
        }

        /// <summary>
        /// Adds one toolbar button. For a private chat it is a call button: after confirmation it
        /// dials the peer's mobile number from the cache, or from GetFullUserInfo if the cache has
        /// no entry. For a group it opens the group settings page, bound to the group id.
        /// </summary>
        async Task InitWindowData()
        {
            if (ChatData.Type == ChatIndexType.User)
            {
                // 私聊
                ToolbarItems.Add(new ToolbarItem("Filter", "tell_white.png", () =>
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Title = "拨打电话",
                        Message = "点击确定给" + nickName + "拨打电话.",
                        OkText = "确定",
                        CancelText = "取消",
                        OnAction = async (ok) =>
                        {
                            if (ok)
                            {
                                var cu = GetUserCache(ChatData.Id);
                                if (cu == null)
                                {
                                    cu = await NewChatClient.GetFullUserInfo(ChatData.Id);
                                    SetUserCache(cu);
                                }
                                if (cu != null)
                                {
                                    DSHelper.External.openDial(cu.Mobile);
                                }
                            }
                        }
                    });
                }));
            }
            else
            {
                //   群聊
                ToolbarItems.Add(new ToolbarItem("Filter", "my_icon08_white.png", () =>
                {
                    // The navigation is guarded by OpenPageVerification on the settings page's
                    // name, and the keyboard is dismissed first.
                    if (PageUtility.OpenPageVerification(GroupSet.pageName))
                    {
                        econtent.Unfocus();
                        GroupSet groupSet = new GroupSet();
                        groupSet.BindingContext = ChatData.Id;
                        Navigation.PushAsync(groupSet);
                    }
                }));
            }
        }

        /// <summary>
        /// Initial history load. The isInitList flag guards it, so a second call during loading
        /// skips the fetch. Each message's sender is cached before the list is bound. Revoke
        /// notices are applied to the new collection, and the list is scrolled to centre the newest
        /// message. Pull-to-refresh and its header hint are enabled only when there was history.
        /// </summary>
        async Task InitListData()
        {
            if (!isInitList)
            {
                isInitList = true;
                var list = await NewChatClient.GetChatData(ChatData.Id, (ChatMessageType)ChatData.Type, 0);

                if (list == null)
                {
                    list = new List<ChatMessage>();
                }
                for (int i = 0; i < list.Count; i++)
                {
                    await InitUserCache(list[i]);
                }
                // A new collection replaces cmlist here, so ItemsSource must be reassigned below
                // for the list view to show it.
                cmlist = new ObservableCollection<ChatMessage>(list);
                for (int i = 0; i < cmlist.Count; i++)
                {
                    if (cmlist[i].ContentType == ContentType.Chat_Revoke)
                    {
                        var cm = cmlist[i];
                        RevokeMsg(cm, cmlist);
                    }
                }
                chatList.ItemsSource = cmlist;
                if (list.Count > 0)
                {
                    var lastcm = list[list.Count - 1];
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            chatList.ScrollTo(lastcm, ScrollToPosition.Center, false);
                        }
                        catch (Exception ex) { }
                    });
                    chatList.IsPullToRefreshEnabled = true;
                    headerLabel.Text = "下拉加载更多聊天.";
                }
                else
                {
                    chatList.IsPullToRefreshEnabled = false;
                    headerLabel.Text = "";
                }
                isInitList = false;
            }
            // The live-message subscription is (re)attached only after the first load, whether or
            // not this call did the load.
            GM.Chat_NewMessage.Unsub(this);
            GM.Chat_NewMessage.Sub(this, NewMessage);
        }

        /// <summary>
        /// Appends messages newer than the last Id in the list (0 when empty), fetched with
        /// GetNewData. Revoke notices are applied instead of appended. The finally block resets
        /// isInitList even if the fetch throws, so NewMessage cannot be left waiting.
        /// </summary>
        async Task InitNewData()
        {
            if (!isInitList)
            {
                isInitList = true;
                try
                {
                    var type = (ChatMessageType)ChatData.Type;
                    int lastid = 0;
                    if (cmlist.Count > 0)
                    {
                        lastid = cmlist[cmlist.Count - 1].Id;
                    }
                    var list = await NewChatClient.GetNewData(ChatData.Id, type, lastid);
                    for (int i = 0; i < list.Count; i++)
                    {
                        var cm = list[i];
                        if (cm.ContentType == ContentType.Chat_Revoke)
                        {
                            RevokeMsg(cm, cmlist);
                            continue;
                        }
                        await InitUserCache(cm);
                        lock (cmlist)
                        {
                            cmlist.Add(cm);
                        }
                    }
                    if (list.Count > 0)
                    {
                        var lastcm = list[list.Count - 1];
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                chatList.ScrollTo(lastcm, ScrollToPosition.Center, true);
                            }
                            catch (Exception ex) { }
                        });
                    }
                }
                finally
                {
                    isInitList = false;
                }
            }
        }

        /// <summary>
        /// Part of the IAnimationPage contract; both animation callbacks do nothing here.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// 取消本页面的消息监听
        /// </summary>
        void CancelListening()
        {
            GM.Chat_NewMessage.Unsub(this);
            GM.Chat_GetOMend.Unsub(this);
            GM.App_OnSleep.Unsub(this);
            PlayEvent.Unsub(this);
        }

        void SendTextClicked(object sender, EventArgs e)
        {
            SendText();
        }

        void OnCompleted(object sender, EventArgs e)
        {
            SendText();
        }

        /// <summary>
        /// 发送文字(含表情)
        /// </summary>
        async Task SendText()
        {
            // Whitespace-only text is not sent. The entry is cleared only on SendSuccess, so a
            // failed text stays for another try while a toast shows the reason.
            var text = econtent.Text;
            if (Sending || string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text.Trim()))
            {
                return;
            }
            Sending = true;
            var result = await NewChatClient.SendMessage((ChatMessageType)ChatData.Type, ChatData.Id, text, ContentType.Chat_Text);
            Sending = false;
            if (result == SendResult.SendSuccess)
            {
                econtent.Text = "";
            }
            else
            {
                UserDialogs.Instance.Toast(NewChatClient.SendResultToString(result));
            }
        }

        /// <summary>
        /// 表情面板与键盘切换
        /// </summary>
        void OpenEmoji_Tapped(object sender, EventArgs e)
        {
            // Toggles the emoji panel and swaps the emoji and keyboard icons. Opening the panel
            // hides the soft keyboard and records mode 2; closing it focuses the entry again.
            emojiTab.IsVisible = !emojiTab.IsVisible;
            emoji.IsVisible = !emojiTab.IsVisible;
            keyborad.IsVisible = emojiTab.IsVisible;
            if (emojiTab.IsVisible)
            {
                econtent.Unfocus();
                _KeyboardType = 2;
            }
            else
            {
                econtent.Focus();
            }
        }

        void emoji_Tapped(object sender, EventArgs e)
        {
            // Each emoji cell is a StackLayout whose first child is the Label holding the emoji,
            // which is appended to the entry.
            var label = (Label)((StackLayout)sender).Children[0];
            econtent.Text += label.Text;
        }

        /// <summary>
        /// 删除最后一个字符(一个表情算一个)
        /// </summary>
        void Del_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(econtent.Text))
            {
                return;
            }
            // Counting text elements rather than UTF-16 chars removes a whole surrogate-pair emoji
            // at once. For example, "hi😀" is 4 chars but 3 elements, so it becomes "hi".
            var text = new System.Globalization.StringInfo(econtent.Text);
            econtent.Text = text.SubstringByTextElements(0, text.LengthInTextElements - 1);
        }

        /// <summary>
        /// 文字与语音输入切换
        /// </summary>
        void switch_Tapped(object sender, EventArgs e)
        {
            // Flips between the hold-to-talk button and the text entry, closes the emoji panel,
            // and shows the icon for the other mode. Switching to voice checks the record
            // permission.
            audio.IsVisible = !audio.IsVisible;
            econtent.IsVisible = !audio.IsVisible;
            emojiTab.IsVisible = false;
            VoiceOrKeyBoard.Source = audio.IsVisible ? "keyboard.png" : "voice.png";
            if (audio.IsVisible)
            {
                econtent.Unfocus();
                AudioUtility.IsAuthoritySoundRecord();
            }
        }

        /// <summary>
        /// isRecording ignores repeated touch-downs. The start time is kept for the length
        /// calculation, and a CDialog popup is shown while recording.
        /// </summary>
        void Audio_TouchDown(object sender, EventArgs e)
        {
            if (isRecording)
            {
                return;
            }
            isRecording = true;
            recordStart = DateTime.Now;
            audio.Text = "松开  结束";
            AudioUtility.StartRecord();
            cDialog = new CDialog();
            PopupNavigation.PushAsync(cDialog);
        }

        /// <summary>
        /// 松开: 结束录音, 上传后发送 "秒数,地址"
        /// </summary>
        async void Audio_TouchUp(object sender, EventArgs e)
        {
            // A touch-up without a matching touch-down is ignored.
            if (!isRecording)
            {
                return;
            }
            isRecording = false;
            audio.Text = "按住  说话";
            await PopupNavigation.RemovePageAsync(cDialog);
            var file = AudioUtility.StopRecord();
            // The length is rounded up to whole seconds; 2.3 s becomes 3.
            int seconds = (int)Math.Ceiling((DateTime.Now - recordStart).TotalSeconds);
            if (!file.state)
            {
                UserDialogs.Instance.Toast(file.mess);
                return;
            }
            // The upload's filePath is sent as the second half of "seconds,path", the same format
            // PlayMessage splits.
            var upload = await FileUpLoadUtility.FileUpLoad(file.filePath, "vallezo_chat");
            if (!upload.state)
            {
                UserDialogs.Instance.Toast(upload.mess);
                return;
            }
            var result = await NewChatClient.SendMessage((ChatMessageType)ChatData.Type, ChatData.Id, seconds + "," + upload.filePath, ContentType.Chat_Audio);
            if (result != SendResult.SendSuccess)
            {
                UserDialogs.Instance.Toast(NewChatClient.SendResultToString(result));
            }
        }

        /// <summary>
        /// Sets this page as the requester before opening the gallery, so the ImagesSelected
        /// handler in the constructor calls SendImage here.
        /// </summary>
        void sendimg_Tapped(object sender, EventArgs e)
        {
            MemoryCacheUtility.SelectImagePageName = pageName;
            DSHelper.MediaService.OpenGallery(9);
        }

        /// <summary>
        /// 上传选中的图片, 逐张发送 "小图,大图"
        /// </summary>
        async void SendImage(List<string> images)
        {
            foreach (var path in images)
            {
                var model = await FileUpLoadUtility.FileUpLoad(path, "vallezo_chat");
                if (!model.state)
                {
                    UserDialogs.Instance.Toast(model.mess);
                    continue;
                }
                var paths = model.filePath.Split(',');
                var result = await NewChatClient.SendMessage((ChatMessageType)ChatData.Type, ChatData.Id, paths[0] + "," + paths[1], ContentType.Chat_Image);
                if (result != SendResult.SendSuccess)
                {
                    UserDialogs.Instance.Toast(NewChatClient.SendResultToString(result));
                }
            }
        }

        /// <summary>
        /// 电子合同生成图片后: 本聊天仍打开时询问, 确认后作为图片消息发送
        /// </summary>
        public async void ShowChatPopAgreemetImage(string name, string id, string picPath)
        {
            if (Navigation.NavigationStack.Contains(this) && await DisplayAlert(name, "是否发送该合同", "发送", "取消"))
            {
                var result = await NewChatClient.SendMessage((ChatMessageType)ChatData.Type, ChatData.Id, picPath + "," + picPath, ContentType.Chat_Image);
                if (result != SendResult.SendSuccess)
                {
                    UserDialogs.Instance.Toast(NewChatClient.SendResultToString(result));
                }
            }
        }

        /// <summary>
        /// 撤回: 从列表中去掉被撤回的消息, 留下撤回提示
        /// </summary>
        void RevokeMsg(ChatMessage cm, IList<ChatMessage> list)
        {
            int rid;
            if (!int.TryParse(cm.Content, out rid))
            {
                return;
            }
            lock (cmlist)
            {
                var old = list.FirstOrDefault(c => c.Id == rid);
                if (old != null)
                {
                    list.Remove(old);
                }
                if (!list.Contains(cm))
                {
                    list.Add(cm);
                }
            }
        }

        /// <summary>
        /// 查看聊天中的图片
        /// </summary>
        public void OpenImagesWindow(int id)
        {
            // Collects every image message, passing each message's "small,large" halves to the
            // viewer. The start index is the tapped message's position among them; an id that is
            // not found gives -1, which Math.Max turns into 0.
            var images = cmlist.Where(c => c.ContentType == ContentType.Chat_Image).ToList();
            var imagelist = images.Select(c => new ImageModel { smailImage = c.Content.Split(',')[0], bigImage = c.Content.Split(',')[1], mid = c.Id }).ToList();
            if (PageUtility.OpenPageVerification(ChatImgs.pageName))
            {
                var chatImgs = new ChatImgs();
                chatImgs.BindingContext = new CharImages
                {
                    index = Math.Max(0, images.FindIndex(c => c.Id == id)),
                    imagelist = imagelist,
                    page = pageName,
                    type = (int)ChatData.Type,
                    uid = ChatData.Id,
                    ischat = true
                };
                Navigation.PushAsync(chatImgs);
            }
        }

        /// <summary>
        /// 长按消息菜单: 复制, 转发, 撤回(自己的消息)
        /// </summary>
        public async Task MenuAsync(ChatMessage cm)
        {
            var buttons = new List<string>();
            if (cm.ContentType == ContentType.Chat_Text)
            {
                buttons.Add("复制");
            }
            if (cm.ContentType == ContentType.Chat_Text || cm.ContentType == ContentType.Chat_Image)
            {
                buttons.Add("转发");
            }
            if (cm.Source == uid)
            {
                buttons.Add("撤回");
            }
            if (buttons.Count == 0)
            {
                return;
            }
            switch (await UserDialogs.Instance.ActionSheetAsync(null, "取消", null, null, buttons.ToArray()))
            {
                case "复制":
                    DependencyService.Get<IExternal>().copy(cm.Content);
                    UserDialogs.Instance.Toast("内容已复制到粘贴版");
                    break;
                case "转发":
                    // Forwarding passes a new ChatMessage carrying only the content and its type
                    // to the Multiselect page.
                    var page = new Multiselect();
                    page.BindingContext = new ChatMessage { Content = cm.Content, ContentType = cm.ContentType };
                    await Navigation.PushAsync(page);
                    break;
                case "撤回":
                    // Only a failed revoke is reported here. The list is updated when the revoke
                    // notice comes back as a message and passes through RevokeMsg.
                    if (!await NewChatClient.RevokeMessage(cm))
                    {
                        UserDialogs.Instance.Toast("撤回失败");
                    }
                    break;
            }
        }
    }
}
