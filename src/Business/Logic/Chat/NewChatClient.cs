/*
 * Keeps one chat client that reads from an HTTP API through form-encoded POSTs, holds a WebSocket
 * open for pushed messages, and mirrors messages, chat list rows, users, groups and nicknames into
 * one local SQLite file. Start reloads uid and token from ChatCache, fetches messages newer than
 * the highest local message Id, then opens the socket. The socket's receive loop stores each
 * pushed message and updates its chat list row through SaveSingleMessage. InitLocalData rebuilds
 * the chat list from the server's index data, and GetChatData pages history from the local table,
 * topping it up from the server when fewer than 15 rows are found. The static uid, token,
 * OpenChatData and the in-memory user, group and nickname caches are shared by all methods;
 * OpenChatData marks the conversation on screen so its unread count is not raised and no alert
 * fires for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json.Linq;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Massage;
using Plugin.Connectivity;
using Plugin.Vibrate;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using Newtonsoft.Json;
using SQLite;

namespace ellavio.Logic.Chat
{
    /// <summary>
    /// 新业务GO聊天客户端类
    /// </summary>
    public class NewChatClient
    {
        //API服务器地址
        private const string _ServerBaseUrl = "newchatapi.example:34568/v1";
        /// <summary>
        /// Every HTTP endpoint is built from _ServerBaseUrl over plain http, and each one is
        /// reached through PostHttp with a form-encoded POST that carries the uid, token, Version
        /// and Build headers.
        /// </summary>
        private const string _SendUrl            = "http://" + _ServerBaseUrl + "/message/Send";
        private const string _GetIndexDataUrl    = "http://" + _ServerBaseUrl + "/message/GetIndexData";
        private const string _GetOfflineMessage  = "http://" + _ServerBaseUrl + "/message/GetOfflineMessage";
        private const string _GetChatDataUrl     = "http://" + _ServerBaseUrl + "/message/GetChatData";
        private const string _GetUserInfo = "http://" + _ServerBaseUrl + "/message/GetUserInfo";
        private const string _SetNickName = "http://" + _ServerBaseUrl + "/message/SetNickName";
        private const string _SetGroupPush = "http://" + _ServerBaseUrl + "/message/SetGroupPush";
        private const string _DeleteFriend = "http://" + _ServerBaseUrl + "/message/DeleteFriend";


        //Socket 连接地址
        private const string _ConnUrl = "ws://" + _ServerBaseUrl + "/message/Conn";

        //实例对象
        private static NewChatClient _SingleClient = null;
        /// <summary>
        /// Creates the instance lazily on first read, so the constructor's user info load and its
        /// Chat_StartError subscription happen once for the life of the process.
        /// </summary>
        public static NewChatClient Client
        {
            get
            {
                if (_SingleClient == null)
                {
                    _SingleClient = new NewChatClient();
                }
                return _SingleClient;
            }
        }

        /// <summary>
        /// 当前打开的聊天窗口
        /// </summary>
        internal static ChatIndex OpenChatData = null;

        //账户信息
        private static int uid;
        /// <summary>
        /// uid and token are static and shared by the request headers, the socket handshake and the
        /// queries that work out which side of a one-to-one message is the other user;
        /// LoadLocalUserInfo refreshes both from ChatCache.
        /// </summary>
        private static string token;
        /// <summary>
        /// 连接对象
        /// 登录前：null
        /// 登录后：已建立连接
        /// 断开后：null
        /// </summary>
        private ClientWebSocket conn;
        /// <summary>
        /// 客户端状态
        /// </summary>
        public ClientState State { get; private set; }

        
        /// <summary>
        /// Private, so Client is the only way to get an instance. State starts Closed, and the
        /// callback given to Chat_StartError.Sub sets it back to Closed whenever that callback
        /// runs, which undoes the Starting state that Start sets.
        /// </summary>
        private NewChatClient()
        {
            LoadLocalUserInfo();
            State = ClientState.Closed;
            GM.Chat_StartError.Sub(this, (MessageModel<ClientStartError> obj, ClientStartError state) =>
            {
                State = ClientState.Closed;
            });
        }

        /// <summary>
        /// Copies tokenid and id from ChatCache.user. Any exception, such as one thrown when no
        /// user is cached, is swallowed and leaves the previous uid and token in place, so AppLogin
        /// then answers from the older values.
        /// </summary>
        public static void LoadLocalUserInfo()
        {
            try
            {
                token = ChatCache.user.tokenid;
                uid = ChatCache.user.id;
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// True only when uid is non-zero and token is non-empty; a uid of 0 or an empty token both
        /// count as logged out.
        /// </summary>
        public static bool AppLogin
        {
            get
            {
                if (uid == 0 || String.IsNullOrEmpty(token)) return false;
                return true;
            }
        }
        /// <summary>
        /// 启动
        /// </summary>
        /// <returns>启动是否成功</returns>
        public static async Task<bool> Start()
        {
            // Credentials are reloaded on every call, so a login or logout since the last start
            // takes effect before any request is sent.
            LoadLocalUserInfo();
            if (!AppLogin)
            {
                return false;
            }//1.如果没有登陆
            // State becomes Starting before the checks below. No failure path sets State itself;
            // each one sends Chat_StartError and returns false.
            Client.State = ClientState.Starting;
            GM.Chat_Start.Send();
            // This is the same test as the one above, so with unchanged uid and token it always
            // passes; it can only fail if they were changed after the first check.
            if (!AppLogin)
            {
                GM.Chat_StartError.Send(ClientStartError.NotLocalUserData);
                return false;
            }//1.1发送启动事件

            // Offline messages are stored before the socket opens, so the receive loop begins with
            // a local table that already holds the missed messages.
            if (!await Client.InitOfflineMessage())
            {
                GM.Chat_StartError.Send(ClientStartError.GetOMError);
                return false;
            }//2.获取离线消息

            GM.Chat_GetOMend.Send();//获取离线消息结束
            // connectWS sends ConnectWSError itself when ConnectAsync throws, and the branch below
            // sends it again once connectWS returns false.
            if (!await Client.connectWS())
            {
                GM.Chat_StartError.Send(ClientStartError.ConnectWSError);
                return false;
            }//3.创建连接

            Client.State = ClientState.Connected;
            GM.Chat_Connectd.Send();
            // RefreshNumberCount is not awaited, so Start returns true before the unread total has
            // been read and sent.
            RefreshNumberCount();
            return true;
        }
        /// <summary>
        /// 创建或返回用户的聊天列表
        /// </summary>
        /// <param name="uid">用户Id</param>
        /// <returns>用户的聊天列表</returns>
        public static async Task<ChatIndex> CreateOrGetUserIndexData(int uid)
        {
            // A ChatIndex is built with only Id and the User type so that its PK can be passed to
            // FindAsync; the object is replaced by the lookup result.
            ChatIndex ci = new ChatIndex() { Id = uid, Type = ChatIndexType.User };
            ci = await SQLConn.FindAsync<ChatIndex>(ci.PK);
            // GetFullUserInfo runs even when a row already exists, so the user record is refreshed
            // from the server whenever the local copy lacks Mobile. Its result is used only when a
            // new row has to be created.
            ChatUser cu = await GetFullUserInfo(uid);//在线更新
            if (ci == null)
            {
                ci = new ChatIndex() { Id = uid, Type = ChatIndexType.User };
                // If the user lookup fails, the new row is stored with only Id and Type filled in,
                // and GetIndexData later leaves it out because it has no Content.
                if (cu != null)
                {
                    ci.Sex = cu.Sex;
                    ci.Name = cu.GetNickOrName();
                    ci.Img = cu.Img;
                }
                await SQLConn.InsertOrReplaceAsync(ci);
                return ci;
            }
            return ci;
        }
        /// <summary>
        /// 使用昵称替换用户列表头像的文字
        /// </summary>
        public static async Task SetIndexDataNickName(int uid, string nickName)
        {
            // Does nothing when the user has no chat list row. Otherwise it overwrites Name, saves
            // the row and sends Chat_IndexDataUpdate.
            ChatIndex ci = new ChatIndex() { Id = uid, Type = ChatIndexType.User };
            ci = await SQLConn.FindAsync<ChatIndex>(ci.PK);
            if (ci == null)
            {
                return;
            }
            ci.Name = nickName;
            await SQLConn.UpdateAsync(ci);
            GM.Chat_IndexDataUpdate.Send();
        }

        #region 初始化 启动 关闭 删除 刷新 冲连方法

        /// <summary>
        /// 初始化离线消息
        /// </summary>
        private async Task<bool> InitOfflineMessage()
        {
            bool isVibrate  = CacheUtility.Get("ISSHOCKKEY") != null ? (bool)CacheUtility.Get("ISSHOCKKEY") : true;
            bool isVoice    = CacheUtility.Get("ISVOICEKEY") != null ? (bool)CacheUtility.Get("ISVOICEKEY") : false;

            // The highest local message Id is the cursor: the server is asked for messages after
            // it, and 0 is sent when the message table is empty.
            int lastid = await GetLastMessageId();//获取本地数据库最后一个id
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                { "cmid",   lastid.ToString() }
            };
            // PostHttp returns null on an exception and an empty string on a non-200 status, and
            // both are treated as failure here.
            string r = await PostHttp(_GetOfflineMessage, postdata);
            if (String.IsNullOrEmpty(r))
            {
                return false;
            }
            JObject result;
            List<ChatMessage> cmlist;
            try
            {
                // A body that is not JSON, or one without ChatData, makes the method return false,
                // and Start then reports GetOMError.
                result = JObject.Parse(r);
                cmlist = result["ChatData"].ToObject<List<ChatMessage>>();
            }
            catch (Exception e) { return false; }

            // An empty batch counts as success and leaves every local table unchanged.
            if (cmlist == null || cmlist.Count == 0)
            {
                return true;
            }
            //撤回的消息
            List<ChatMessage> rlist = cmlist.Where(c => c.ContentType == ContentType.Chat_Revoke).ToList();
            // For each revoke message, Content holds the Id of the revoked message. If that
            // message is in this same batch it is dropped before insertion; otherwise the stored
            // copy is deleted by Id. The revoke message itself stays in cmlist and is inserted. A
            // Content that is not a number makes int.Parse throw out of this method.
            if (rlist != null && rlist.Count > 0)
            {
                for (int i = 0; i < rlist.Count; i++)
                {
                    ChatMessage tempcm = rlist[i];
                    int rid = int.Parse(tempcm.Content);
                    ChatMessage rcm = cmlist.Where(c => c.Id == rid).FirstOrDefault();
                    if (rcm != null)//不保存消息
                    {
                        cmlist.Remove(rcm);
                    }
                    else
                    {
                        rcm = new ChatMessage() { Id = rid };
                        await SQLConn.DeleteAsync(rcm);//删除数据
                    }
                }
            }
            await SQLConn.InsertAllAsync(cmlist);//所有离线消息入库
            // indexData is loaded after the insert, and it grows below as missing user rows are
            // created, so the update loop also covers the new rows.
            List<ChatIndex> indexData = await SQLConn.Table<ChatIndex>().ToListAsync();//获取数据库所有的聊天列表
            //创建不存在的聊天数据
            Dictionary<int, bool> pcUser = new Dictionary<int, bool>();
            // Walks the batch from the end. pcUser records senders already found in indexData so
            // each is looked up once. A sender with no row gets a new User row holding only Id and
            // Type, and adding it to indexData lets later messages from that sender find it.
            for (int i = cmlist.Count - 1; i >= 0; i--)
            {
                ChatMessage cm = cmlist[i];
                if (cm.MessageType == ChatMessageType.UserMessage && !pcUser.ContainsKey(cm.Source))
                {
                    if (indexData.Where(c => c.Id == cm.Source && c.Type == ChatIndexType.User).Count() > 0)
                    {
                        pcUser[cm.Source] = true;
                    }
                    else
                    {
                        ChatIndex ci = new ChatIndex();
                        ci.Id = cm.Source;
                        ci.Type = ChatIndexType.User;
                        await SQLConn.InsertAsync(ci);
                        indexData.Add(ci);
                    }
                }
            }
            //更新所有User和Group列表项
            for (int i = 0; i < indexData.Count; i++)
            {
                ChatIndex ci = indexData[i];
                // The conversation on screen is skipped, so its unread count and preview stay as
                // they are; its unchanged row is still written back by UpdateAllAsync.
                if (OpenChatData != null && ci.PK == OpenChatData.PK)
                {
                    continue;
                }//是否为已打开的窗口 防止错误推送
                // The cast relies on ChatIndexType and ChatMessageType having the same numeric
                // values for user and group entries, because messageType is compared with each
                // message's MessageType.
                ChatMessageType messageType = (ChatMessageType)ci.Type;
                if (ci.Type == ChatIndexType.User)//如果是人聊天
                {
                    // Adds to the existing count only the messages from that user, not sent by
                    // this account, whose ContentType is positive; for example, three such
                    // messages from user 7 raise row 7's Number by 3.
                    ci.Number += cmlist.Count(cm => cm.Source != uid && cm.Source == ci.Id && cm.MessageType == messageType && (int)cm.ContentType > 0);
                    // The preview comes from the highest-Id message whose Source is the row's
                    // user, so messages this account sent to that user do not change the preview.
                    ChatMessage lastcm = cmlist.Where(cm => cm.Source == ci.Id && cm.MessageType == messageType).OrderByDescending(cm => cm.Id).FirstOrDefault();
                    if (lastcm != null)
                    {
                        // A local nickname from GetNickName wins over the sender's Name. An empty
                        // result falls back to the sender's Name, which also becomes the row name.
                        string nickName = GetNickName(lastcm.Source);
                        if (String.IsNullOrEmpty(nickName))
                        {
                            nickName = lastcm.User.Name;
                        }
                        ci.Content = CreateContentText(lastcm, nickName);
                        ci.SendTime = lastcm.SendTime;
                        ci.LastId = lastcm.Id;
                        ci.Img = lastcm.User.Img;
                        ci.Name = nickName;//这里如果备注为null 则使用普通名称

                        // The stored user record is created from the message sender when it is
                        // missing, and it is rewritten only when Name, Sex or Img differ from the
                        // message's copy.
                        ChatUser cu = await GetUserInfo(ci.Id);
                        if (cu == null)
                        {
                            cu = lastcm.User;
                            await SaveUserInfo(cu);
                        }
                        else
                        {
                            if (cu.Name != lastcm.User.Name || cu.Sex != lastcm.User.Sex || cu.Img != lastcm.User.Img)
                            {
                                cu.Name = lastcm.User.Name;
                                cu.Sex = lastcm.User.Sex;
                                cu.Img = lastcm.User.Img;
                                await SaveUserInfo(cu);
                            }
                        }
                    }
                }
                else//群聊天
                {
                    // Group rows are counted and previewed by Target, the group Id. This account's
                    // own messages are left out of the count but can still be the preview.
                    ci.Number += cmlist.Count(cm => cm.Source != uid && cm.Target == ci.Id && cm.MessageType == messageType && (int)cm.ContentType > 0);
                    ChatMessage lastcm = cmlist.Where(cm => cm.Target == ci.Id && cm.MessageType == messageType).OrderByDescending(cm => cm.Id).FirstOrDefault();
                    if (lastcm != null)
                    {
                        ci.Content = CreateContentText(lastcm, lastcm.User.GetNickOrName());
                        ci.SendTime = lastcm.SendTime;
                        ci.LastId = lastcm.Id;
                    }
                }

                if (OpenChatData == null || OpenChatData.PK == ci.PK)
                {
                    if (ci.Type == ChatIndexType.Group)
                    {
                        ChatGroup cg = await GetGroupInfo(ci.Id);
                        if (cg.IsPush == 1)
                        {
                            
                        }
                    }
                }

            }
            // All rows, including those inserted above, are written back in one call; Start then
            // calls RefreshNumberCount to send the new total.
            await SQLConn.UpdateAllAsync(indexData);//批量更新列表
            return true;
        }

        /// <summary>
        /// 删除聊天记录列表
        /// </summary>
        /// <param name="id">聚聊ID</param>
        /// <param name="type">消息类型</param>
        /// <returns></returns>
        public static async Task<bool> DeleteChatIndex(int id, ChatIndexType type)
        {
            // Only Id and Type are filled in; the overload below reads nothing else apart from
            // passing the object to DeleteAsync.
            return await DeleteChatIndex(new ChatIndex() { Id = id, Type = type });
        }
        public static async Task<bool> DeleteChatIndex(ChatIndex ci)
        {
            // For a user entry the friend must first be deleted on the server; if that fails, the
            // local row is kept and false is returned. Group entries are only deleted locally.
            if (ci.Type == ChatIndexType.User)
            {
                if (!await DeleteFriend(ci.Id))
                {
                    return false;
                }
            }
            await SQLConn.DeleteAsync(ci);
            return true;
        }
        /// <summary>
        /// Returns true only when the response parses and Code is 1. A null body, bad JSON or a
        /// missing Code all land in the catch and give false.
        /// </summary>
        public static async Task<bool> DeleteFriend(int uid)
        {
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                {   "friendUid",     uid.ToString() }
            };
            var r = await PostHttp(_DeleteFriend,postdata);
            try
            {
                JObject result = JObject.Parse(r);
                int c = result["Code"].ToObject<int>();
                if (c == 1)
                {
                    return true;
                }
            }
            catch (Exception e) { }
            return false;
        }
        /// <summary>
        /// 获取离线消息的最后一个Id
        /// </summary>
        private async Task<int> GetLastMessageId()
        {
            // Returns 0 on an empty table, and InitOfflineMessage sends that 0 as its cursor.
            ChatMessage cm = await SQLConn.Table<ChatMessage>().OrderByDescending(c => c.Id).Take(1).FirstOrDefaultAsync();
            if (cm == null) return 0;
            return cm.Id;
        }
        /// <summary>
        /// 连接WebSocket通道
        /// </summary>
        /// <returns>是否连接成功</returns>
        private async Task<bool> connectWS()
        {
            // Any previous socket is closed and then disposed, each step in its own try so that a
            // failure in one still lets the other run. The field is cleared before a new socket is
            // assigned.
            if (conn != null)
            {
                try
                {
                    await conn.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch { }
                try
                {
                    conn.Dispose();
                }
                catch { }
                conn = null;
            }

            conn = new ClientWebSocket();
            // The handshake carries uid, token, Version and Build, the same four headers PostHttp
            // adds to every HTTP request.
            conn.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);
            conn.Options.SetRequestHeader("uid", uid.ToString());
            conn.Options.SetRequestHeader("token", token);
            conn.Options.SetRequestHeader("Version", Model.Config.VersionName);
            conn.Options.SetRequestHeader("Build", Model.Config.VersionCode);
            try
            {
                // An exception from ConnectAsync is not rethrown; whether the connection succeeded
                // is decided from the socket state below.
                await conn.ConnectAsync(new Uri(_ConnUrl), CancellationToken.None);
            }
            catch (Exception e) {
                GM.Chat_StartError.Send(ClientStartError.ConnectWSError);
            }
            // Only an open socket starts the receive loop. The loop runs through Task.Run and is
            // not awaited, so connectWS returns as soon as the handshake completes.
            if (conn.State == WebSocketState.Open)
            {
                Task.Run(beginReceive);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 停止连接
        /// </summary>
        /// <returns>关闭状态</returns>
        public static async Task<bool> Stop()
        {
            // State is set to Closed before the socket is closed, so when the receive loop's
            // pending read fails it finds Closed and exits instead of reconnecting.
            Client.State = ClientState.Closed;
            try
            {
                if (Client.conn != null)
                {
                    // Errors from CloseAsync are ignored. The socket object is dropped without
                    // Dispose, Chat_Closed is sent in every case, and the method always returns
                    // true.
                    await Client.conn.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            catch (Exception e) { }
            Client.conn = null;
            GM.Chat_Closed.Send();//链接关闭时的事件发送
            return true;
        }

        #endregion

        /// <summary>
        /// 开始Websocket通道监听
        /// </summary>
        private async Task beginReceive()
        {
            // ws holds the socket this loop was started for. Comparing it with conn later shows
            // whether a newer connection has replaced it, and in that case this loop stops without
            // touching the new one.
            ClientWebSocket ws = conn;
            // pending collects fragments until EndOfMessage, because one text message can arrive
            // over several receives.
            List<byte> pending = new List<byte>();
            while (true)
            {
                // A new 10240-byte buffer is used for each receive; a longer message arrives in
                // pieces that are joined through pending.
                ArraySegment<byte> receivebuff = new ArraySegment<byte>(new byte[10240]);
                WebSocketReceiveResult result;
                try
                {
                    // Any receive error lands in the catch below, including the one caused when
                    // Stop closes the socket. After a 500 ms pause the loop either exits or
                    // reconnects, and in both cases this loop ends.
                    result = await ws.ReceiveAsync(receivebuff, CancellationToken.None);
                }//出错一律断开
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("链接开始重连");
                    await Task.Delay(500);
                    // Stop sets Closed and clears conn, and a successful reconnect replaces conn,
                    // so either condition means another path now owns the connection.
                    if (State == ClientState.Closed || conn != ws)
                    {
                        break;
                    }
                    // A new socket starts its own receive loop, so this loop stops after the
                    // attempt. If the attempt fails, the client is stopped and Chat_Closed is
                    // sent.
                    if (!await connectWS())
                    {
                        Console.WriteLine("重连失败");
                        await Stop();
                    }
                    Console.WriteLine("重连代码执行完成");
                    break;
                }
                // A close frame from the server stops the client only if this socket is still the
                // current one; a loop for an older socket just exits.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    if (conn == ws) await Stop();//服务器主动关闭链接
                    break;
                }
                else if (result.MessageType == WebSocketMessageType.Text)
                {
                    // Only result.Count bytes are real data, and the rest of the buffer is
                    // ignored.
                    pending.AddRange(receivebuff.Array.Take(result.Count));
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    string json = "";
                    // Decoding only after the whole message has been joined keeps multi-byte UTF-8
                    // characters intact when they are split across frames.
                    json = Encoding.UTF8.GetString(pending.ToArray());
                    pending.Clear();
                    ChatMessage cm;
                    try
                    {
                        // A message that fails to parse is logged and skipped, and the loop keeps
                        // reading.
                        cm = JsonConvert.DeserializeObject<ChatMessage>(json);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("解析消息失败：" + json);
                        continue;
                    }
                    // The message is stored and its chat list row updated before Chat_NewMessage
                    // is sent.
                    await SaveSingleMessage(cm);//保存消息
                    GM.Chat_NewMessage.Send(cm);  //通知界面处理消息
                    Console.WriteLine(json);
                    // Alert settings are read again for each message; by default vibration is on
                    // and sound is off.
                    bool isVibrate = CacheUtility.Get("ISSHOCKKEY") != null ? (bool)CacheUtility.Get("ISSHOCKKEY") : true;
                    bool isVoice = CacheUtility.Get("ISVOICEKEY") != null ? (bool)CacheUtility.Get("ISVOICEKEY") : false;
                    // 当前是否是聊天窗口
                    if (OpenChatData != null)
                    {
                        try
                        {
                            // The chat a message belongs to is its sender for a user message and
                            // its target for a group message. Alerts are muted when that chat is
                            // the one that is open.
                            ChatIndexType _cit = (ChatIndexType)cm.MessageType;
                            int _id = cm.Target;
                            if (_cit == ChatIndexType.User)
                            {
                                _id = cm.Source;
                            }
                            if (OpenChatData.Id == _id && OpenChatData.Type == _cit)
                            {
                                isVibrate = false;
                                isVoice = false;
                            }
                        }
                        catch (Exception e) { }
                    }
                    else if (cm.ContentType == ContentType.Chat_Revoke)
                    {
                        // Revokes are muted only when no chat is open. With a chat open, a revoke
                        // for a different chat still alerts.
                        isVibrate = false;
                        isVoice = false;
                    }
                    if (isVibrate || isVoice)
                    {
                        // Group messages alert only when the stored group has IsPush equal to 1,
                        // and a group that is not stored gives no alert. User messages alert
                        // without any such check.
                        if (cm.MessageType == ChatMessageType.GroupMessage)
                        {
                            ChatGroup cg = await GetGroupInfo(cm.Target);
                            if (cg != null && cg.IsPush == 1)
                            {
                                NewMessagerRemind(isVibrate, isVoice);
                            }
                        }
                        else
                        {
                            NewMessagerRemind(isVibrate, isVoice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vibrates, plays the ring, or does both according to the two flags; when both are false
        /// it does nothing.
        /// </summary>
        private void NewMessagerRemind(bool isVibrate, bool isVoice)
        {
            if (isVibrate && !isVoice)
            {
                CrossVibrate.Current.Vibration();
            }
            else if (isVoice && !isVibrate)
            {
                DSHelper.Audio.playRing();
            }
            else if (isVibrate && isVoice)
            {
                CrossVibrate.Current.Vibration();
                DSHelper.Audio.playRing();
            }
        }


        #region 本地数据库操作

        /// <summary>
        /// All five tables live in this one file under FileHelper's local DB path; ResetLocalData
        /// empties the tables rather than removing the file.
        /// </summary>
        static string _DBFileName = "newchat_v1.db3";
        /// <summary>
        /// Each read opens a new async connection. The flags create the file on first use and let
        /// these connections share one cache.
        /// </summary>
        internal static SQLiteAsyncConnection SQLConn
        {
            get
            {
                return new SQLiteAsyncConnection(FileHelper.GetLocalDBPath(_DBFileName), SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.SharedCache);
            }
        }
        /// <summary>
        /// This synchronous counterpart is used where a result is needed without awaiting, and
        /// callers wrap it in using so it gets closed.
        /// </summary>
        internal static SQLiteConnection SyncSQLConn
        {
            get
            {
                return new SQLiteConnection(FileHelper.GetLocalDBPath(_DBFileName), SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.SharedCache);
            }
        }

        /// <summary>
        /// Creates all five tables. CreateTable keeps existing tables and their rows, so this can
        /// run on every launch. If any creation throws, the error is logged, false is returned, and
        /// the tables already created remain.
        /// </summary>
        public static bool SyncCreateTables()
        {
            using (SQLiteConnection conn = SyncSQLConn)
            {
                try
                {
                    conn.CreateTable<ChatIndex>();//聊天列表
                    conn.CreateTable<ChatMessage>();//聊天消息表
                    conn.CreateTable<ChatNickname>();//昵称列表
                    conn.CreateTable<ChatUser>();//用户信息表
                    conn.CreateTable<ChatGroup>();//群信息表
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("创建数据库失败:" + e.Message);
                    return false;
                }
            }
        }
        /// <summary>
        /// Deletes every row from the five tables but keeps the tables. A failure logs the error
        /// and skips the tables after the one that failed.
        /// </summary>
        public static void SyncClearLocalDB()
        {
            using (SQLiteConnection conn = SyncSQLConn)
            {
                try
                {
                    conn.DeleteAll<ChatIndex>();//聊天列表
                    conn.DeleteAll<ChatMessage>();//聊天消息表
                    conn.DeleteAll<ChatNickname>();//昵称列表
                    conn.DeleteAll<ChatUser>();//用户信息表
                    conn.DeleteAll<ChatGroup>();//群信息表
                }
                catch (Exception e)
                {
                    Console.WriteLine("清除本地聊天数据库失败:" + e.Message);
                }
            }
        }

        /// <summary>
        /// 清除本地所有数据并重新初始化
        /// </summary>
        public static async Task ResetLocalData()
        {
            // Stops the client first, then empties the tables, rebuilds the chat list from the
            // server and starts again; the boolean results of InitLocalData and Start are not
            // checked.
            await Stop();
            SyncClearLocalDB();
            await InitLocalData();
            await Start();
        }

        public static async Task ClearChatIndexNumber(ChatIndex ci)
        {
            await ClearChatIndexNumber(ci.Id, ci.Type);
        }
        /// <summary>
        /// 清除列表数量
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="cit">列表类型</param>
        public static async Task ClearChatIndexNumber(int id, ChatIndexType cit)
        {
            // The raw SQL names the table chat_index with columns number, id and type, and the
            // enum is passed as its int value.
            await SQLConn.ExecuteAsync("update chat_index set number = 0 where id = ? and type = ?", id, (int)cit);
        }
        /// <summary>
        /// 刷新消息的数量
        /// </summary>
        public static async Task RefreshNumberCount()
        {
            // Sums Number over every chat list row and sends the total through
            // Chat_RefreshNumberCount.
            int cnumber = await SQLConn.ExecuteScalarAsync<int>("select sum(number) from chat_index");
            GM.Chat_RefreshNumberCount.Send(cnumber);
        }

        #endregion

        #region 初始化本地数据库

        /// <summary>
        /// 是否已经执行过初始化了
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> IsInitLocalData()
        {
            // Any chat list row counts as proof that InitLocalData has run, so an account with an
            // empty list always reads as not initialised.
            return await SQLConn.Table<ChatIndex>().CountAsync() != 0;
        }
        /// <summary>
        /// 初始化本地数据库
        /// </summary>
        /// <returns>是否成功</returns>
        public static async Task<bool> InitLocalData()
        {
            LoadLocalUserInfo();
            if(!AppLogin)
            {
                return false;
            }//如果没有登陆

            // The highest stored message Id is sent as lastid, or 0 when no messages are stored.
            ChatMessage lastCM = await SQLConn.Table<ChatMessage>().OrderByDescending(cm => cm.Id).FirstOrDefaultAsync();
            int lastid = lastCM == null ? 0 : lastCM.Id;
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                { "lastid", lastid.ToString() }
            };
            string r = await PostHttp(_GetIndexDataUrl, postdata);
            if (String.IsNullOrEmpty(r))
            {
                return false;
            }
            // Parsing happens outside any try, so a non-JSON body, or a missing IndexData below,
            // throws out of this method.
            JObject result = JObject.Parse(r);
            #region 覆盖昵称列表
            try
            {
                List<ChatNickname> nicknames = null;
                var tempnn = result.GetValue("Nickname");
                if (tempnn != null)
                {
                    nicknames = tempnn.ToObject<List<ChatNickname>>();
                }
                // The nickname table is dropped and recreated only when the server sends at least
                // one nickname, so an empty or missing list keeps the local nicknames.
                if (nicknames != null && nicknames.Count > 0)
                {
                    await SQLConn.DropTableAsync<ChatNickname>();
                    await SQLConn.CreateTableAsync<ChatNickname>();
                    await SQLConn.InsertAllAsync(nicknames);
                }
            }
            catch (Exception e) { }
            #endregion
            // Each message in IndexData drives one chat list row below, and its MessageCount
            // becomes that row's unread count.
            List<ChatMessage> indexCM = result["IndexData"].ToObject<List<ChatMessage>>();
            List<ChatIndex> ciList = await SQLConn.Table<ChatIndex>().ToListAsync();
            //比对聊天的数据
            for (int i = 0; i < ciList.Count; i++)
            {
                //获取所有聊天项
                ChatIndex ci = ciList[i];
                // A local row is deleted when no IndexData message belongs to it: group rows match
                // on Target and user rows on Source. A user row whose latest message was sent by
                // this account matches nothing here, is deleted, and is then written again by the
                // next loop, because ciList still holds it.
                ChatMessageType cmt = (ChatMessageType)ci.Type;
                ChatMessage tempcm = null;
                if (cmt == ChatMessageType.GroupMessage)
                {
                    tempcm = indexCM.Find(c => c.Target == ci.Id && c.MessageType == cmt);
                }
                else
                {
                    tempcm = indexCM.Find(c => c.Source == ci.Id && c.MessageType == cmt);
                }
                if (tempcm == null)
                {
                    await SQLConn.DeleteAsync(ci);//删除项
                }
            }
            //插入聊天列表
            for (int i = 0; i < indexCM.Count; i++)
            {
                ChatMessage cm = indexCM[i];
                Console.WriteLine(JsonConvert.SerializeObject(cm));
                //如果消息类型为用户消息，且消息是自己发送的，则获取对方的用户Id
                ChatIndexType cit = (ChatIndexType)cm.MessageType;
                // For a user message from the other side the row key is the sender. For this
                // account's own message, and for every group message, it is Target.
                int id = cm.Target;
                if (cit == ChatIndexType.User && cm.Source != uid)
                {
                    id = cm.Source;
                }
                //根据最新的消息来创建或获取聊天索引
                ChatIndex ci = ciList.Find(c => c.Id == id && c.Type == cit);
                if (ci == null)
                {
                    ci = new ChatIndex();
                    ci.Id = id;
                    ci.Type = cit;
                }
                //如果未创建则创建聊天索引
                ChatUser user = null;
                // user is taken from the message only when Source is positive and UserInfo is
                // non-empty; otherwise it stays null.
                if (cm.Source > 0 && !String.IsNullOrEmpty(cm.UserInfo))
                {
                    user = cm.User;
                }
                if (cit == ChatIndexType.Group)
                {
                    // GroupInfo is parsed and saved for every group entry, and the row takes the
                    // group's Name and Img.
                    ChatGroup cg = JsonConvert.DeserializeObject<ChatGroup>(cm.GroupInfo);
                    await SaveGroupInfo(cg);
                    ci.Name = cg.Name;//群名称
                    ci.Img = cg.Img;
                }
                else
                {
                    // The other user's Id is Source, or Target when this account sent the message.
                    // The stored record for that Id is then written with the Name, Sex and Img
                    // carried by the message.
                    int _uid = cm.Source;
                    if(_uid == uid)
                    {
                        _uid = cm.Target;
                    }
                    ChatUser userinfo = await GetUserInfo(_uid);
                    if (userinfo == null)
                    {
                        userinfo = user;
                        await SaveUserInfo(userinfo);
                    }
                    else
                    {
                        userinfo.Name = user.Name;
                        userinfo.Sex = user.Sex;
                        userinfo.Img = user.Img;
                        await SaveUserInfo(userinfo);
                    }
                    
                    ci.Name = user.GetNickOrName();//设置昵称
                    ci.Img = user.Img;//设置头像
                    ci.Sex = user.Sex;//设置性别
                }
                // Number is replaced by the server's MessageCount, not added to.
                ci.Number = cm.MessageCount;
                // An empty nickname is used when the message carried no user.
                ci.Content = CreateContentText(cm,user != null ? user.GetNickOrName():"");
                ci.SendTime = cm.SendTime;
                ci.LastId = cm.Id;
                Console.WriteLine(JsonConvert.SerializeObject(ci));
                // A failed write is logged and the loop moves on to the next entry; the method
                // still returns true.
                try
                {
                    await SQLConn.InsertOrReplaceAsync(ci);
                }
                catch(Exception eee)
                {
                    Console.WriteLine(eee.Message);
                }
                user = null;
            }
            return true;
        }

        #endregion

        #region 发送消息

        /// <summary>
        /// 撤回消息
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public static async Task<bool> RevokeMessage(ChatMessage cm)
        {
            // Only this account's own messages can be revoked. The revoke goes out as a
            // Chat_Revoke message whose content is the revoked Id, and the local copy is deleted
            // only after SendSuccess, after SendMessage's save has already deleted that Id through
            // SaveSingleMessage.
            if (cm.Source != uid)
            {
                return false;
            }
            SendResult sendResult = await SendMessage(cm.MessageType, cm.Target, cm.Id.ToString(), ContentType.Chat_Revoke);
            if (sendResult != SendResult.SendSuccess)
            {
                return false;
            }
            await SQLConn.DeleteAsync(cm);
            return true;
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="type">消息类型</param>
        /// <param name="target">对象Id</param>
        /// <param name="content">发送的内容</param>
        /// <param name="ct">发送的格式</param>
        /// <returns></returns>
        public static async Task<SendResult> SendMessage(ChatMessageType type, int target, String content, ContentType ct)
        {
            // Without a network connection nothing is posted and NetworkUnavailable is returned.
            if (!CrossConnectivity.Current.IsConnected)
            {//没有网络
                return SendResult.NetworkUnavailable;
            }
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                {   "type",    ((int)type).ToString() },
                {   "target",  target.ToString() },
                {   "content",     content },
                {   "contenttype", ((int)ct).ToString() }
            };
            var r = await PostHttp(_SendUrl, postdata);
            // A null or empty response means SendFail.
            if (String.IsNullOrEmpty(r)) return SendResult.SendFail;
            SendResult sr = SendResult.SendFail;
            try
            {
                JObject result = JObject.Parse(r);
                int sendStatuCode = result["Code"].ToObject<int>();
                // The server's Code is cast directly to SendResult, so the two must share numeric
                // values; a code the enum does not list gets SendResultToString's default text.
                sr = (SendResult)sendStatuCode;
                if (sr == SendResult.SendSuccess)//如果发送成功
                {
                    // On success, the Message in the response is stored and announced, so the
                    // sender's own copy enters the local table with the Id the server returned.
                    ChatMessage cm = result["Message"].ToObject<ChatMessage>();
                    await SaveSingleMessage(cm);
                    GM.Chat_NewMessage.Send(cm);
                }
                else if (sr == SendResult.UserRemoved)//如果退出聊天了
                {
                    // UserRemoved causes the chat list to be rebuilt from the server.
                    await InitLocalData();
                }
            }
            catch (Exception e) { sr = SendResult.SendFail; }
            return sr;
        }

        /// <summary>
        /// 发送HTTP Post请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="postArgs">POST内容</param>
        /// <returns>Json</returns>
        private static async Task<String> PostHttp(string url, Dictionary<string, string> postArgs)
        {
            HttpClient client;
            // A new HttpClient with the platform's native handler is built for each call, with a
            // 10 second timeout.
            client = new HttpClient(new NativeMessageHandler());
            client.Timeout = new TimeSpan(0, 0, 10);
            // A null argument posts an empty form.
            FormUrlEncodedContent PostContent = new FormUrlEncodedContent(postArgs ?? new Dictionary<string, string>());
            client.DefaultRequestHeaders.Add("uid", uid.ToString());
            client.DefaultRequestHeaders.Add("token", token);
            client.DefaultRequestHeaders.Add("Version", Model.Config.VersionName);
            client.DefaultRequestHeaders.Add("Build", Model.Config.VersionCode);
            //发送请求
            try
            {
                var r = await client.PostAsync(url, PostContent);
                // The body is returned only for status 200. Any other status gives an empty string
                // and any exception, timeouts included, gives null, so callers check the result
                // with IsNullOrEmpty.
                if (r.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await r.Content.ReadAsStringAsync();
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                return null;
            }
        }



        #endregion

        #region 用户/消息操作
        
        /// <summary>
        /// 添加单条消息
        /// </summary>
        /// <param name="cm">聊天消息</param>
        /// <returns></returns>
        static async Task SaveSingleMessage(ChatMessage cm)
        {
            // The message row is inserted before anything else. That includes system messages,
            // which return right after the insert and leave the chat list unchanged.
            await SQLConn.InsertAsync(cm);
            if (cm.MessageType == ChatMessageType.SystemMessage)
            {
                return;
            }
            if (cm.ContentType == ContentType.Chat_Revoke)
            {
                // A revoke deletes the message whose Id is in Content, while the revoke itself
                // stays stored and becomes the row's preview.
                await SQLConn.DeleteAsync(new ChatMessage { Id = int.Parse(cm.Content) });
            }
            #region 修改聊天列表

            ChatIndexType indexDataType = (ChatIndexType)cm.MessageType;

            // Row key: Source for a user message from the other side, otherwise Target, the same
            // rule InitLocalData uses.
            int TargetId = cm.Target;//对象的Id
            if (indexDataType == ChatIndexType.User && cm.Source != uid)
            {
                TargetId = cm.Source;
            }
            // For this account's own user message, the display user is the recipient's stored
            // record, so the preview and row name show the other person; that record may be null.
            ChatUser user = cm.User;
            if (indexDataType == ChatIndexType.User && cm.Source == uid)
            {
                user = await GetUserInfo(cm.Target);
            }
            string nickName = user != null ? user.GetNickOrName() : "";
            ChatIndex ci = await SQLConn.Table<ChatIndex>().Where(d => d.Id == TargetId && d.Type == indexDataType).FirstOrDefaultAsync();//最近的消息INDEX
            // A group message with no existing row is kept in the message table but does not
            // create a chat list row.
            if (indexDataType == ChatIndexType.Group && ci == null)
            {
                return;
            }//如果是群消息 这里是没有创建群 但是收到了群消息的情况 不入库
            if (ci == null)
            {
                ci = new ChatIndex();
                ci.Id = TargetId;
                ci.Type = indexDataType;
            }

            //如果是用户消息 这里做用户更新处理
            if (indexDataType == ChatIndexType.User)
            {
                // The stored record for TargetId is created from cm.User when it is missing, and
                // otherwise updated from user.
                ChatUser cu = await GetUserInfo(TargetId);
                if (cu == null)
                {
                    cu = cm.User;
                    await SaveUserInfo(cu);
                }
                else
                {
                    cu.Name = user.Name;
                    cu.Sex = user.Sex;
                    cu.Img = user.Img;
                    await SaveUserInfo(cu);
                }

                if (user != null)
                {
                    ci.Img = user.Img;//设置头像
                    ci.Name = nickName;//设置昵称 优先取备注，没有才去昵称
                    ci.Sex = user.Sex;//设置性别
                }
            }
            ci.Content = CreateContentText(cm, nickName);

            // The unread count is set to zero for this account's own messages and for the open
            // chat; otherwise only a positive ContentType adds one.
            if (cm.Source == uid || (OpenChatData != null && OpenChatData.PK == ci.PK))
            {//执行条件是：服务器发回的消息是自己的，或者用户正在视图中咨询，不增加数量
                ci.Number = 0;
            }
            else if ((int)cm.ContentType > 0)
            {
                ci.Number++;
            }
            ci.LastId = cm.Id;
            ci.SendTime = cm.SendTime;


            await SQLConn.InsertOrReplaceAsync(ci);//插入或覆盖聊天索引表
            // The total is sent again only while this row still has unread messages, and the call
            // is not awaited.
            if (ci.Number != 0) RefreshNumberCount();
            #endregion
        }
        /// <summary>
        /// 获取聊天基础列表
        /// </summary>
        public static async Task<List<ChatIndex>> GetIndexData()
        {
            List<ChatIndex> indexs = await SQLConn.Table<ChatIndex>().OrderByDescending(d => (int)d.Type).OrderByDescending(d => d.LastId).ToListAsync();

            List<ChatIndex> newlist = new List<ChatIndex>();
            for (int i = 0; i < indexs.Count; i++)
            {
                ChatIndex temp = indexs[i];
                // Rows without preview text, such as those created with only Id and Type, are left
                // out of the list.
                if (String.IsNullOrEmpty(temp.Content))
                {
                    continue;
                }
                newlist.Add(temp);
            }
            return newlist;
        }
        /// <summary>
        /// 获取聊天记录前15条
        /// </summary>
        public static async Task<List<ChatMessage>> GetChatData(int id, ChatMessageType type, int cmid)
        {
            Expression<Func<ChatMessage, bool>> sql = null;
            // A cmid of 0 means start from the newest: it becomes int.MaxValue, so every stored Id
            // passes the Id < cmid filter.
            if (cmid == 0)
            {
                cmid = int.MaxValue;
            }
            if (type == ChatMessageType.GroupMessage)
            {
                sql = cm => cm.Target == id && cm.MessageType == type && cm.Id < cmid;
            }
            else
            {
                // A one-to-one conversation is every message between this account and id, in
                // either direction.
                sql = cm => (cm.Source == uid && cm.Target == id || cm.Source == id && cm.Target == uid) && cm.MessageType == type && cm.Id < cmid;
            }
            // Takes the 15 highest Ids below cmid.
            List<ChatMessage> result = await SQLConn.Table<ChatMessage>().Where(sql).OrderByDescending(cm => cm.Id).Take(15).ToListAsync();
            if (result == null)
            {
                result = new List<ChatMessage>();
            }
            // When fewer than 15 rows are found locally, the server is asked for messages below
            // the smallest local Id, or below the cursor if none were found. For example, 9 local
            // rows with Ids 40 to 48 request messages before 40, and cmid 0 with no rows sends
            // int.MaxValue. Server rows are appended and the whole result is sorted ascending by
            // Id.
            if (result.Count < 15)
            {
                if(result.Count>0)
                cmid = result.Min(c => c.Id);
                List<ChatMessage> serverData = await GetChatDataFromServer(id, type,cmid);
                if (serverData != null)
                {
                    result.AddRange(serverData);
                }
            }
            result = result.OrderBy(cm => cm.Id).ToList();
            return result;
        }

        /// <summary>
        /// 获取新数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="cmid"></param>
        /// <returns></returns>
        public static async Task<List<ChatMessage>> GetNewData(int id, ChatMessageType type, int cmid)
        {
            List<ChatMessage> result = null;
            Expression<Func<ChatMessage, bool>> sql = null;
            if (type == ChatMessageType.GroupMessage)
            {
                // Returns every stored message with an Id above cmid, oldest first, reading only
                // the local table.
                sql = cm => cm.Target == id && cm.MessageType == type && cm.Id > cmid;
            }
            else
            {
                sql = cm => (cm.Source == uid && cm.Target == id || cm.Source == id && cm.Target == uid) && cm.MessageType == type && cm.Id > cmid;
            }
            result = await SQLConn.Table<ChatMessage>().Where(sql).OrderByDescending(cm => cm.Id).ToListAsync();
            if (result == null)
            {
                result = new List<ChatMessage>();
            }
            result = result.OrderBy(cm => cm.Id).ToList();
            return result;
        }

        /// <summary>
        /// 从服务器获取聊天数据
        /// </summary>
        /// <param name="id">UID/聊天Id</param>
        /// <param name="type">消息类型</param>
        /// <param name="cmid">已获取最小消息ID</param>
        static async Task<List<ChatMessage>> GetChatDataFromServer(int id, ChatMessageType type, int cmid)
        {
            // Asks for 15 messages of this conversation older than cmid.
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "type",((int)type).ToString() },
                { "count",15.ToString() },
                { "cmid",cmid.ToString() }
            };
            string r = await PostHttp(_GetChatDataUrl, postdata);//从服务器获取聊天记录
            if (String.IsNullOrEmpty(r))
            {
                return null;
            }
            List<ChatMessage> cmlist = null;
            // Parsing happens outside the try, so a non-JSON body throws to the caller, while a
            // missing or malformed ChatData gives an empty list.
            JObject result = JObject.Parse(r);
            try
            {
                var temp = result.GetValue("ChatData");
                if (temp != null)
                {
                    cmlist = temp.ToObject<List<ChatMessage>>();//读取聊天记录
                }
            }
            catch (Exception e)
            {
            }
            if (cmlist == null)
            {
                cmlist = new List<ChatMessage>();
            }
            if (cmlist.Count > 0)
            {
                //开启异步存储
                for (int i = 0; i < cmlist.Count; i++)
                {
                    // Each returned message is inserted or replaced, and its sender's record is
                    // saved from the message when GetUserInfo finds none.
                    await SQLConn.InsertOrReplaceAsync(cmlist[i]);
                    //插入聊天用户信息
                    if (await GetUserInfo(cmlist[i].Source) == null)
                    {
                        await SaveUserInfo(cmlist[i].User);
                    }
                }
            }
            return cmlist;
        }
        /// <summary>
        /// 在线在本地获取用户的信息
        /// </summary>
        /// <param name="uid">用户Id</param>
        /// <returns>用户信息</returns>
        public static async Task<ChatUser> GetFullUserInfo(int uid)
        {
            ChatUser u = await GetUserInfo(uid);
            // A record without Mobile counts as incomplete and triggers a server fetch. The
            // fetched record is saved only if it has Mobile but is returned either way. A non-200
            // response replaces the local record with null, while an exception keeps it.
            if (u == null || String.IsNullOrEmpty(u.Mobile))//如果获取不到，或者获取的信息不健全
            {
                Dictionary<string, string> postdata = new Dictionary<string, string>
                {
                    { "id", uid.ToString() }
                };
                var r = await PostHttp(_GetUserInfo, postdata);//在线获取
                try
                {
                    u = JsonConvert.DeserializeObject<ChatUser>(r);
                }
                catch (Exception e) { }
                if (u != null && !String.IsNullOrEmpty(u.Mobile))
                {
                    await SaveUserInfo(u);
                }
            }
            return u;
        }

        /// <summary>
        /// Always fetches from the server without checking the local table. It saves only records
        /// that have Mobile and returns null when the response is empty or cannot be parsed.
        /// </summary>
        public static async Task<ChatUser> RefreshUserInfo(int uid)
        {
            ChatUser u = null;
            Dictionary<string, string> postdata = new Dictionary<string, string>
                {
                    { "id", uid.ToString() }
                };
            var r = await PostHttp(_GetUserInfo, postdata);//在线获取
            try
            {
                u = JsonConvert.DeserializeObject<ChatUser>(r);
            }
            catch (Exception e) { }
            if (u != null && !String.IsNullOrEmpty(u.Mobile))
            {
                await SaveUserInfo(u);
            }
            return u;
        }
        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <param name="cu"></param>
        public static async Task SaveUserInfo(ChatUser cu)
        {
            // UserCache is updated before the row is written, so GetUserInfo returns the new
            // record immediately.
            await SQLConn.InsertOrReplaceAsync(UserCache[cu.Id] = cu);
        }
        /// <summary>
        /// 设置用户昵称
        /// </summary>
        /// <param name="uid">用户Id</param>
        /// <param name="nickName">昵称</param>
        /// <returns>是否成功</returns>
        public static async Task<bool> SetNickName(int uid, string nickName)
        {
            // The local nickname row is written, or deleted when the nickname is empty, before the
            // server is asked, and a server failure does not undo it.
            ChatNickname cn = new ChatNickname() { TargetUid = uid, NickName = nickName };
            try
            {
                if (String.IsNullOrEmpty(nickName))
                {
                    await SQLConn.DeleteAsync(cn);//删除本地备注
                }
                else
                {
                    await SQLConn.InsertOrReplaceAsync(cn);
                }

                Dictionary<string, string> postdata = new Dictionary<string, string>
                {
                    { "targetUid",   cn.TargetUid.ToString() },
                    { "nickName",    cn.NickName }
                };
                var r = await PostHttp(_SetNickName, postdata);//服务器中添加备注
                JObject result = JObject.Parse(r);
                // A null body or a missing Code lands in the catch and returns false.
                int sendStatuCode = result["Code"].ToObject<int>();
                if ((SendResult)sendStatuCode == SendResult.SendSuccess)
                {
                    // Remove followed by Add replaces any cached value, and the cache changes only
                    // after the server accepts the nickname.
                    _NickNameCache.Remove(uid);
                    _NickNameCache.Add(uid, nickName);
                    return true;
                }
                return false;
            }
            catch (Exception e) { return false; }
        }
        public static async Task<bool> SetGroupRemind(int gid, bool Remind)
        {
            // Returns true without a request when IsPush already matches. IsPush is changed on the
            // object GetGroupInfo just stored in GroupCache, and the row is saved only after
            // SendSuccess.
            int isPush = Remind ? 1 : 0;
            ChatGroup cg = await GetGroupInfo(gid);
            if (cg == null)
            {
                return false;
            }
            if ((cg.IsPush == 1) == Remind)
            {
                return true;
            }
            cg.IsPush = isPush;
            Dictionary<string, string> postdata = new Dictionary<string, string>
            {
                {   "gid",     gid.ToString() },
                {   "ispush",    isPush.ToString() }
            };
            var r = await PostHttp(_SetGroupPush, postdata);
            if (String.IsNullOrEmpty(r))
            {
                return false;
            }
            try
            {
                JObject result = JObject.Parse(r);
                int sendStatuCode = result["Code"].ToObject<int>();
                if ((SendResult)sendStatuCode == SendResult.SendSuccess)
                {
                    await SaveGroupInfo(cg);
                    return true;
                }
                return false;
            }
            catch (Exception e) { return false; }
        }

        #endregion

        #region 获取用户信息

        /// <summary>
        /// UserCache keeps every lookup result, including null, so a user missing from the table
        /// keeps being reported as null until SaveUserInfo stores a record.
        /// </summary>
        private static Dictionary<int, ChatUser> UserCache = new Dictionary<int, ChatUser>();
        private static Dictionary<int, ChatGroup> GroupCache = new Dictionary<int, ChatGroup>();

        /// <summary>
        /// 获取人信息
        /// </summary>
        public static async Task<ChatUser> GetUserInfo(int id)
        {
            if (UserCache.ContainsKey(id))
            {
                return UserCache[id];
            }
            else
            {
                return UserCache[id] = await SQLConn.FindAsync<ChatUser>(id);
            }
        }
        /// <summary>
        /// 获取群信息
        /// </summary>
        public static async Task<ChatGroup> GetGroupInfo(int gid)
        {
            // Always reads the table and overwrites the GroupCache entry, so GroupCache is written
            // here but lookups still go to the database.
            return GroupCache[gid] = await SQLConn.FindAsync<ChatGroup>(gid);
        }


        public static async Task SaveGroupInfo(ChatGroup g)
        {
            if (g == null) return;
            await SQLConn.InsertOrReplaceAsync(GroupCache[g.Id] = g);
        }

        #endregion

        #region 工具

        private static Dictionary<int, string> _NickNameCache = new Dictionary<int, string>();

        static string CreateContentText(ChatMessage cm, string nickName)
        {
            // A message with Id 0 returns its Content unchanged.
            if (cm.Id == 0)
            {
                return cm.Content;
            }
            StringBuilder sb = new StringBuilder();
            // Group previews begin with the sender: this account's own messages use a fixed self
            // label, and other messages use the nickname passed in.
            if (cm.MessageType == ChatMessageType.GroupMessage)
            {
                if (cm.Source == uid)
                {
                    sb.Append("自己");
                }
                else
                {
                    sb.Append(nickName);//如果是群消息，先存入用户昵称
                }
            }
            switch (cm.ContentType)
            {
                case ContentType.Chat_Revoke:
                    sb.Append("撤回了一条消息");
                    break;
                case ContentType.Chat_Text:
                    // Text puts a colon between sender and text only for group messages with a
                    // non-zero Source, so sender A with text hi gives A:hi. Other content types
                    // replace the content with a fixed description, and unknown types get a fixed
                    // upgrade prompt.
                    if (cm.MessageType == ChatMessageType.GroupMessage && cm.Source != 0)
                    {
                        sb.Append(":");
                    }
                    sb.Append(cm.Content);
                    break;
                case ContentType.Chat_Image:
                    sb.Append("发送了一张图片");
                    break;
                case ContentType.Chat_Audio:
                    sb.Append("发送了一段语音");
                    break;
                case ContentType.Chat_Video:
                    sb.Append("发送了一个视频");
                    break;
                default:
                    sb.Append("未知类型,请升级您的业务GO软件");
                    break;
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取Username备注名称
        /// </summary>
        public static string GetNickName(int uid)
        {
            // Results, including empty ones, are kept in _NickNameCache, so each uid reaches the
            // database at most once, and errors also cache an empty string. Apart from this
            // method, only SetNickName changes the cache.
            if (_NickNameCache.ContainsKey(uid))
            {
                return _NickNameCache[uid];
            }
            else
            {
                using (SQLiteConnection conn = SyncSQLConn)
                {
                    try
                    {
                        ChatNickname cn = null;
                        cn = conn.Table<ChatNickname>().Where(nn => nn.TargetUid == uid).FirstOrDefault();
                        if (cn != null)
                        {
                            return _NickNameCache[uid] = cn.NickName;
                        }
                        return _NickNameCache[uid] = String.Empty;
                    }
                    catch (Exception e)
                    {
                        return _NickNameCache[uid] = String.Empty;
                    }
                }
            }
        }
        public static string SendResultToString(SendResult sr)
        {
            // Maps each known result to a message for the user. Any other value, including server
            // codes cast in SendMessage that the enum does not list, gets the default text.
            switch (sr)
            {
                case SendResult.NetworkUnavailable:
                    return "当前网络不可用";
                case SendResult.LoginOut:
                    return "当前账号已在其他设备登录";
                case SendResult.NotLogin:
                    return "用户未登录";
                case SendResult.SendSuccess:
                    return "发送成功";
                case SendResult.SendFail:
                    return "发送失败";
                case SendResult.GroupGAGUser:
                    return "用户已被群禁用";
                case SendResult.FriendsDontReceiveYourMessages:
                    return "好友不接收您的消息";
                case SendResult.UpperLimit:
                    return "已达到当天发送上限";
                case SendResult.UserDisable:
                    return "用户已被禁用";
                case SendResult.UserNotInGroup:
                    return "用户不在群中";
                case SendResult.GroupNotFound:
                    return "群不存在";
                default:
                    return "未知类型";
            }
        }

        #endregion
    }
}
