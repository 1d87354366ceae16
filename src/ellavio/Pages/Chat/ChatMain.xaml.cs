/*
 * Shows the list of chat indexes from NewChatClient and opens a Chat page when a row is picked, a
 * push notification arrives, or a user id is sent on OpenChat. The constructor binds the list to
 * one ObservableCollection, starts the client, and subscribes to GM messages that all lead to
 * RefreshData. InitData updates that collection in place from the freshly fetched indexes. Every
 * way of opening a chat uses the same steps: create a Chat page, bind the index, store it as
 * NewChatClient.OpenChatData, clear its unread number, then push the page. When the host page
 * reappears, OpenChatData is cleared and the list is reloaded.
 */
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using ellavio.Model.DB;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using ellavio.Model.Massage;
using ellavio.Template;
using ellavio.Model;
using Newtonsoft.Json.Linq;
using AsNum.XFControls;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMain : Xamarin.Forms.ContentView, IDisposable
    {
        //聊天详情
        Chat chat;
        //聊天列表
        ObservableCollection<ChatIndex> indexList = new ObservableCollection<ChatIndex>();

        /// <summary>
        /// A message channel, named by its key string, that carries a user id; the constructor
        /// subscribes OpenNewChat to it and Dispose removes that subscription.
        /// </summary>
        internal static MessageModel<int> OpenChat = new MessageModel<int>("chatmain_openchat");

        public ChatMain()
        {
            InitializeComponent();

            // SelectedItem is set back to null at the end so that tapping the same row again still
            // fires ItemSelected; the event raised by that reset is ignored by the null check.
            chatview.ItemSelected += (sender, e) =>
            {
                var ci = chatview.SelectedItem as ChatIndex;
                if (ci == null) return;
                // The open steps only run if OpenPageVerification allows the Chat page; the
                // selection is cleared either way.
                if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.Chat"))
                {
                    chat = new Chat();
                    chat.BindingContext = ci;
                    NewChatClient.OpenChatData = ci;
                    NewChatClient.ClearChatIndexNumber(ci);
                    this.Navigation.PushAsync(chat);
                }
                chatview.SelectedItem = null;
            };

            // The template selector receives the delete callback; after the user confirms, the
            // index is deleted, the unread total is recounted, and only then is the list reloaded.
            chatview.ItemTemplate = new ChatListCellDataTemplateSelector(async (ci) =>
             {
                 if (await UserDialogs.Instance.ConfirmAsync("是否删除与" + ci.Name + "的聊天?", null, "是", "否"))
                 {
                     await NewChatClient.DeleteChatIndex(ci);
                     await NewChatClient.RefreshNumberCount();
                     InitData();
                 }
             });
            // Bound once; InitData changes this same collection in place, so the list view sees
            // adds, removals and replacements.
            chatview.ItemsSource = indexList;

            System.Console.WriteLine("聊天列表页构造");
            // Not awaited, so the constructor carries on while the client starts and the first
            // load runs.
            InitChat();

            // New messages, the GetOMend notice and index updates all go through RefreshData,
            // which reloads only while the host page is visible.
            GM.Chat_NewMessage.Sub<ChatMessage>(this, (sender, cm) =>
            {
                RefreshData();
            });

            GM.Chat_GetOMend.Sub(this, (sender) =>
            {
                RefreshData();
            });

            GM.Chat_IndexDataUpdate.Sub(this, (sender) =>
            {
                RefreshData();
            });
            OpenChat.Sub<int>(this, OpenNewChat);

            //监听推送消息页面打开聊天界面通知
            GM.App_ReceivePushData.Sub<PushData>(this, ReceivePushData);

            InitSettingPage();
        }

        //列表选中
        public void ChatListItemTapped(ChatIndex ci)
        {
            if (ci == null) return;
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.Chat"))
            {
                chat = new Chat();
                chat.BindingContext = ci;
                NewChatClient.OpenChatData = ci;
                NewChatClient.ClearChatIndexNumber(ci);
                this.Navigation.PushAsync(chat);
            }
        }

        //列表长按
        public async Task ChatListItemLongPressed(ChatIndex ci)
        {
            // Group chats cannot be deleted by long press; only other index types get the confirm
            // dialog.
            if (ci == null || ci.Type == ChatIndexType.Group) return;
            if (await UserDialogs.Instance.ConfirmAsync("是否删除与" + ci.Name + "的聊天?", null, "是", "否"))
            {
                await NewChatClient.DeleteChatIndex(ci);
                await NewChatClient.RefreshNumberCount();
                await InitData();
            }
        }

        void InitSettingPage()
        {
            //4s搜索框根据屏幕尺寸隐藏
            if (Device.RuntimePlatform == "iOS" && ScreenUtility.GetDPS() < 375)
            {
                // The search image is hidden on iOS screens narrower than 375 DPS.
                img_search.IsVisible = false;
            }
        }

        /// <summary>
        /// 监听接收到推送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pd"></param>
        async void ReceivePushData(object sender, PushData pd)
        {
            //仅处理在聊天界面和列表界面的通知
            if (!(Application.Current.MainPage is Xamarin.Forms.NavigationPage)) { return; }

            #region
            // ExtraData must contain type, MassageType, Source and Target; anything whose type is
            // not "msg" is ignored.
            JObject _jobj = pd.ExtraData;
            if (_jobj["type"].ToString() != "msg") { return; }//只处理推送类型为消息的通知
            int per_type = _jobj["MassageType"].ToObject<int>();
            int per_person_uid = _jobj["Source"].ToObject<int>();
            int per_target = _jobj["Target"].ToObject<int>();
            #endregion


            // A MassageType of 1 opens a one-to-one chat with the Source uid; any other value is
            // treated as a group, keyed by Target.
            if (1 == per_type)//个人消息
            {
                OpenNewChat(null, per_person_uid);
            }
            else//群消息
            {
                #region
                // This temporary index only supplies the PK for a group with this id; it is
                // swapped for the matching entry in indexList, and if that group is not listed
                // nothing opens.
                var ci = new ChatIndex
                {
                    Id = per_target,
                    Type = ChatIndexType.Group
                };
                ci = indexList.Where(c => c.PK == ci.PK).FirstOrDefault();
                if (ci == null) return;
                // A failed pop to root is swallowed so the chat page is still pushed.
                try
                {
                    await Navigation.PopToRootAsync(true);
                }
                catch (Exception)
                {
                }
                chat = new Chat();
                chat.BindingContext = ci;
                NewChatClient.OpenChatData = ci;
                NewChatClient.ClearChatIndexNumber(ci);
                Navigation.PushAsync(chat, true);
                #endregion
            }
        }

        /// <summary>
        /// 打开与制定用户的聊天界面
        /// </summary>
        /// <param name="uid"></param>
        async void OpenNewChat(object sender, int uid)
        {
            //只处理自己主窗口下的消息打开
            if ((PageUtility.FindPage(this)) == null) return;

            // Gets the existing index for this user or creates a new one, so a chat can open even
            // if the user is not yet in the list.
            var ci = await NewChatClient.CreateOrGetUserIndexData(uid);

            try
            {
                await Navigation.PopToRootAsync(true);
                chat = new Chat();
                chat.BindingContext = ci;
                NewChatClient.OpenChatData = ci;
                NewChatClient.ClearChatIndexNumber(ci);
                Navigation.PushAsync(chat, true);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("OpenNewChat异常:" + ex);
            }

        }
        /// <summary>
        /// Runs each time the parent changes; once a host page is found, P_Appearing is attached to
        /// its Appearing event.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            var p = PageUtility.FindPage(this);
            if (p != null)
                p.Appearing += P_Appearing;
        }

        private void P_Appearing(object sender, EventArgs e)
        {
            // Coming back to the list means no chat is open, so OpenChatData is cleared before the
            // reload and the red-dot count refresh.
            NewChatClient.OpenChatData = null;
            if ((PageUtility.FindPage(this)) != null)
            {
                InitData();
                //消息红点
                NewChatClient.RefreshNumberCount();
            }
        }

        async Task InitChat()
        {
            await NewChatClient.Start();
            await InitData();
        }

        async Task RefreshData()
        {
            var p = PageUtility.FindPage(this);
            // Skips the reload while the host page is missing or hidden; P_Appearing reloads when
            // it shows again.
            if (p != null && p.IsVisible)
            {
                await InitData();
            }
        }

        /// <summary>
        /// While a load is running, further calls return at once and are not queued; finally resets
        /// the flag even if fetching throws.
        /// </summary>
        bool isInitDataing;
        async Task InitData()
        {
            if (!isInitDataing)
            {
                isInitDataing = true;
                try
                {
                    var indexs = await NewChatClient.GetIndexData();
                    // Trims the extra rows from the end first: 5 shown and 3 fetched leaves rows
                    // 0–2, which are then compared. With 4 shown and 6 fetched, rows 4 and 5 are
                    // appended when i reaches Count.
                    while (indexList.Count > indexs.Count)
                        indexList.RemoveAt(indexList.Count - 1);
                    for (int i = 0; i < indexs.Count; i++)
                    {
                        if (i == indexList.Count)
                            indexList.Add(indexs[i]);
                        else
                        {
                            var ci = indexList[i];
                            var newci = indexs[i];
                            // A row is replaced only when Id, SendTime, Number or Name differs, so
                            // changes to other fields stay hidden until one of these four changes.
                            if (
                                ci.Id != newci.Id
                                || ci.SendTime != newci.SendTime
                                || ci.Number != newci.Number
                                || ci.Name != newci.Name)
                                indexList[i] = newci;
                        }
                    }
                }
                finally
                {
                    isInitDataing = false;
                }
            }
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // The search page opens only when the list has at least one index.
            if (indexList == null || indexList.Count == 0) return;

            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatSearchUser"))
            {
                Navigation.PushAsync(new ChatSearchUser());
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes cleanup run at most once, however often Dispose is called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    var p = PageUtility.FindPage(this);
                    if (p != null)
                    {
                        try
                        {
                            p.Appearing -= P_Appearing;
                        }
                        catch (Exception)
                        {
                        }
                        // OpenChat is unsubscribed only when the host page can still be found.
                        OpenChat.Unsub(this);
                    }
                }
                disposedValue = true;
            }
        }


        /// <summary>
        /// Public entry point that runs the disposing cleanup path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
