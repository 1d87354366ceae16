// Replacement for the app's servers (stubs/Server): the chat server: chat list, messages, the websocket, offline queue, user and group settings.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EllavioServer;

// The chat server http://newchatapi.example:34568/v1/message/... (NewChatClient). Its calls carry the
// headers uid + token (the token LoginInfo gave) and answer {"Code":1,...}; a bad token gets HTTP 401,
// which the client takes as "no answer". Group chats are the circles the user follows.
public static class ChatApi
{
    // Numbers of the app's enums ChatMessageType / ChatIndexType / ContentType (ellavio.Model.DB):
    // push payloads use MassageType 1 for a personal chat, and only ContentType > 0 counts as unread.
    public const int UserMessage = 1, GroupMessage = 2, SystemMessage = 3;
    public const int ChatRevoke = 0, ChatText = 1, ChatImage = 2, ChatAudio = 3, ChatVideo = 4;
    // The app's SendResult: the Code of message/Send.
    public const int SendFail = 0, SendSuccess = 1, UserNotInGroup = 9, GroupNotFound = 10;
    // Members a page of circle/GetCircleInUsers
    public const int MembersPage = 10;

    public static void Register()
    {
        Router.Add(Router.ChatHost, "message/GetIndexData", GetIndexData);
        Router.Add(Router.ChatHost, "message/GetOfflineMessage", GetOfflineMessage);
        Router.Add(Router.ChatHost, "message/GetChatData", GetChatData);
        Router.Add(Router.ChatHost, "message/Send", Send);
        Router.Add(Router.ChatHost, "message/GetUserInfo", GetUserInfo);
        Router.Add(Router.ChatHost, "message/SetNickName", SetNickName);
        Router.Add(Router.ChatHost, "message/SetGroupPush", SetGroupPush);
        Router.Add(Router.ChatHost, "message/DeleteFriend", DeleteFriend);
        Router.AddRaw(Router.ChatHost, "message/Conn", Conn);
        Router.Add(Router.Api, "circle/GetCircleInUsers", GetCircleInUsers);
        Router.Add(Router.Api, "user/ReadUserInfoSearch", ReadUserInfoSearch);
    }

    static JsonObject Denied(Call c)
    {
        c.HttpStatus = 401;
        return new JsonObject { ["Code"] = 0, ["Error"] = "用户未登录" };
    }

    /// <summary>A user as the app's ChatUser (UserInfo, GetUserInfo).</summary>
    public static JsonObject ChatUserJson(Store s, User u) => new()
    {
        ["Id"] = u.Id,
        ["Name"] = u.Name,
        ["Sex"] = u.Sex,
        ["Img"] = u.Img,
        ["Mobile"] = u.Mobile,
        ["Company"] = u.Company,
        ["Companyshort"] = u.Companyshort,
        ["GroupNames"] = string.Join("、", s.CirclesOf(u).Select(ci => ci.Name)),
    };

    /// <summary>A circle as the app's ChatGroup (GroupInfo).</summary>
    public static JsonObject GroupJson(Store s, Circle ci, User viewer) => new()
    {
        ["Id"] = ci.Id,
        ["Name"] = ci.Name,
        ["Img"] = ci.Img,
        ["Number"] = s.Followers(ci.Id),
        ["IsPush"] = s.Data.GroupPushes.Any(p => p.Uid == viewer.Id && p.Gid == ci.Id && p.IsPush == 0) ? 0 : 1,
    };

    /// <summary>A stored message as the app's ChatMessage JSON.</summary>
    public static JsonObject MessageJson(Store s, Message m, User viewer, int count = 0)
    {
        var sender = m.Source > 0 ? s.UserById(m.Source) : null;
        string groupInfo = null;
        if (m.MessageType == GroupMessage && s.CircleById(m.Target) is Circle ci)
            groupInfo = GroupJson(s, ci, viewer).ToJsonString(R.Options);
        return new JsonObject
        {
            ["Id"] = m.Id,
            ["Source"] = m.Source,
            ["Target"] = m.Target,
            ["MessageType"] = m.MessageType,
            ["Content"] = m.Content,
            ["ContentType"] = m.ContentType,
            ["SendTime"] = (int)m.SendTime,
            ["UserInfo"] = sender == null ? "" : ChatUserJson(s, sender).ToJsonString(R.Options),
            ["GroupInfo"] = groupInfo,
            ["MessageCount"] = count,
        };
    }

    /// <summary>Is the message one the user may see (theirs, to them, or in one of their circles)?</summary>
    static bool Sees(User u, Message m) =>
        m.MessageType == UserMessage ? m.Source == u.Id || m.Target == u.Id
        : m.MessageType == GroupMessage ? u.Cids.Contains(m.Target)
        : m.Target == u.Id || m.Target == 0;

    /// <summary>
    /// message/GetIndexData {lastid}: the user's chat list. IndexData = the newest message of each
    /// conversation (one per followed circle, one per person talked with), MessageCount = messages from
    /// others after lastid, less those still waiting for GetOfflineMessage (it counts them). A circle with no
    /// message yet gets a greeting row with Id 0 (shown, not stored).
    /// Nickname = the remarks the user set [{TargetUid, NickName}].
    /// </summary>
    static JsonNode GetIndexData(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        int.TryParse(c["lastid"], out var lastid);
        var mine = c.Data.Messages.Where(m => Sees(u, m)).ToList();
        var waiting = c.Data.Offline.Where(o => o.Uid == u.Id).Select(o => o.MessageId).ToHashSet();
        var index = new JsonArray();
        foreach (var ci in c.Store.CirclesOf(u))
        {
            var msgs = mine.Where(m => m.MessageType == GroupMessage && m.Target == ci.Id).ToList();
            int count = msgs.Count(m => m.Id > lastid && m.Source != u.Id && m.ContentType > 0 && !waiting.Contains(m.Id));
            var newest = msgs.OrderByDescending(m => m.Id).FirstOrDefault() ?? new Message
            {
                Target = ci.Id, MessageType = GroupMessage, Content = "欢迎加入" + ci.Name + "群", ContentType = ChatText,
                SendTime = u.CidsTime > 0 ? u.CidsTime : u.Ctime,
            };
            index.Add(MessageJson(c.Store, newest, u, count));
        }
        foreach (var g in mine.Where(m => m.MessageType == UserMessage)
                     .GroupBy(m => m.Source == u.Id ? m.Target : m.Source))
        {
            var newest = g.OrderByDescending(m => m.Id).First();
            if (c.Data.FriendDeletes.Any(d => d.Uid == u.Id && d.FriendUid == g.Key && d.LastId >= newest.Id)) continue;
            int count = g.Count(m => m.Id > lastid && m.Source != u.Id && m.ContentType > 0 && !waiting.Contains(m.Id));
            index.Add(MessageJson(c.Store, newest, u, count));
        }
        var nick = new JsonArray(c.Data.Nicknames.Where(n => n.Uid == u.Id).Select(n => (JsonNode)new JsonObject
        {
            ["TargetUid"] = n.TargetUid,
            ["NickName"] = n.NickName,
        }).ToArray());
        return new JsonObject { ["Code"] = 1, ["Nickname"] = nick, ["IndexData"] = index };
    }

    /// <summary>
    /// message/GetOfflineMessage {cmid}: ChatData = the messages sent to the user while no socket of theirs was
    /// open (Id > cmid, oldest first); they are then delivered and leave the queue.
    /// </summary>
    static JsonNode GetOfflineMessage(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        int.TryParse(c["cmid"], out var cmid);
        var waiting = c.Data.Offline.Where(o => o.Uid == u.Id).Select(o => o.MessageId).ToHashSet();
        var list = c.Data.Messages.Where(m => m.Id > cmid && waiting.Contains(m.Id)).OrderBy(m => m.Id)
            .Select(m => (JsonNode)MessageJson(c.Store, m, u)).ToArray();
        c.Data.Offline.RemoveAll(o => o.Uid == u.Id);
        c.Dirty = true;
        return new JsonObject { ["Code"] = 1, ["ChatData"] = new JsonArray(list) };
    }

    /// <summary>message/GetChatData {id, type, count, cmid}: ChatData = up to count messages of the conversation older than cmid, newest first.</summary>
    static JsonNode GetChatData(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        int.TryParse(c["id"], out var id);
        int.TryParse(c["type"], out var type);
        if (!int.TryParse(c["count"], out var count)) count = 15;
        if (!int.TryParse(c["cmid"], out var cmid) || cmid <= 0) cmid = int.MaxValue;
        var list = c.Data.Messages.Where(m => m.Id < cmid && m.MessageType == type && Sees(u, m)
                && (type == GroupMessage ? m.Target == id : m.Source == id || m.Target == id))
            .OrderByDescending(m => m.Id).Take(count).Select(m => (JsonNode)MessageJson(c.Store, m, u)).ToArray();
        return new JsonObject { ["Code"] = 1, ["ChatData"] = new JsonArray(list) };
    }

    /// <summary>
    /// message/Send {type, target, content, contenttype}: stores the message with the next Id and pushes it to
    /// every socket of the target user, or of each member of the circle (not the sender's); one without an open
    /// socket gets it through GetOfflineMessage. Revoke (contenttype 0,
    /// content = the Id) takes back one's own message. {Code, Message}.
    /// </summary>
    static JsonNode Send(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        int.TryParse(c["type"], out var type);
        int.TryParse(c["target"], out var target);
        if (!int.TryParse(c["contenttype"], out var ct)) ct = -1;
        var content = c["content"];
        int code = CheckSend(c, u, type, target, ct, content);
        if (code != SendSuccess) return new JsonObject { ["Code"] = code };
        var m = new Message { Id = c.Store.NextMessageId(), Source = u.Id, Target = target, MessageType = type, Content = content, ContentType = ct, SendTime = Store.Now };
        if (ct == ChatRevoke) c.Data.Messages.RemoveAll(o => o.Id == int.Parse(content));
        c.Data.Messages.Add(m);
        c.Dirty = true;
        foreach (var r in c.Data.Users.Where(o => o.Id != u.Id && (type == GroupMessage ? o.Cids.Contains(target) : o.Id == target)).ToList())
        {
            if (c.Host.Chat.Count(r.Id) > 0) _ = c.Host.Chat.Send(r.Id, MessageJson(c.Store, m, r));
            else c.Data.Offline.Add(new Offline { Uid = r.Id, MessageId = m.Id });
        }
        return new JsonObject { ["Code"] = SendSuccess, ["Message"] = MessageJson(c.Store, m, u) };
    }

    static int CheckSend(Call c, User u, int type, int target, int ct, string content)
    {
        if (ct < ChatRevoke || ct > ChatVideo || content == "") return SendFail;
        if (type == GroupMessage)
        {
            if (c.Store.CircleById(target) == null) return GroupNotFound;
            if (!u.Cids.Contains(target)) return UserNotInGroup;
        }
        else if (type != UserMessage || target == u.Id || c.Store.UserById(target) == null) return SendFail;
        if (ct == ChatRevoke)
        {
            var old = int.TryParse(content, out var rid) ? c.Data.Messages.FirstOrDefault(m => m.Id == rid) : null;
            if (old == null || old.Source != u.Id || old.MessageType != type || old.Target != target) return SendFail;
        }
        return SendSuccess;
    }

    /// <summary>message/GetUserInfo {id}: the user as a bare ChatUser.</summary>
    static JsonNode GetUserInfo(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        var o = int.TryParse(c["id"], out var id) ? c.Store.UserById(id) : null;
        return o == null ? new JsonObject { ["Code"] = 0, ["Error"] = "用户不存在" } : ChatUserJson(c.Store, o);
    }

    /// <summary>message/SetNickName {targetUid, nickName}: the caller's remark for the user ("" removes it).</summary>
    static JsonNode SetNickName(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        if (!int.TryParse(c["targetUid"], out var target) || c.Store.UserById(target) == null) return new JsonObject { ["Code"] = 0 };
        c.Data.Nicknames.RemoveAll(n => n.Uid == u.Id && n.TargetUid == target);
        if (c["nickName"] != "") c.Data.Nicknames.Add(new Nickname { Uid = u.Id, TargetUid = target, NickName = c["nickName"] });
        c.Dirty = true;
        return new JsonObject { ["Code"] = 1 };
    }

    /// <summary>message/SetGroupPush {gid, ispush}: whether the caller is reminded of the circle's messages.</summary>
    static JsonNode SetGroupPush(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        if (!int.TryParse(c["gid"], out var gid) || !u.Cids.Contains(gid) || !int.TryParse(c["ispush"], out var ispush)) return new JsonObject { ["Code"] = 0 };
        c.Data.GroupPushes.RemoveAll(p => p.Uid == u.Id && p.Gid == gid);
        c.Data.GroupPushes.Add(new GroupPush { Uid = u.Id, Gid = gid, IsPush = ispush == 0 ? 0 : 1 });
        c.Dirty = true;
        return new JsonObject { ["Code"] = 1 };
    }

    /// <summary>message/DeleteFriend {friendUid}: the chat with the user leaves the caller's list until a newer message.</summary>
    static JsonNode DeleteFriend(Call c)
    {
        var u = c.Caller("token");
        if (u == null) return Denied(c);
        if (!int.TryParse(c["friendUid"], out var friend) || c.Store.UserById(friend) == null) return new JsonObject { ["Code"] = 0 };
        c.Data.FriendDeletes.RemoveAll(d => d.Uid == u.Id && d.FriendUid == friend);
        c.Data.FriendDeletes.Add(new FriendDelete
        {
            Uid = u.Id,
            FriendUid = friend,
            LastId = c.Data.Messages.Where(m => m.MessageType == UserMessage && Sees(u, m) && (m.Source == friend || m.Target == friend)).Select(m => m.Id).DefaultIfEmpty(0).Max(),
        });
        c.Dirty = true;
        return new JsonObject { ["Code"] = 1 };
    }

    static bool Matches(User o, string key) =>
        key == "" || o.Name.Contains(key) || o.Mobile.Contains(key) || o.Companyshort.Contains(key) || o.Company.Contains(key);

    /// <summary>Other users as ServerUser, without their token.</summary>
    static JsonArray UsersJson(Store s, IEnumerable<User> users) =>
        new(users.Select(o => { var j = UserApi.UserJson(s, o); j.Remove("tokenid"); return (JsonNode)j; }).ToArray());

    /// <summary>circle/GetCircleInUsers {page, cid, [search]} (headers): data {userscount, name, img, userlist} (MembersPage a page).</summary>
    static JsonNode GetCircleInUsers(Call c)
    {
        if (c.Caller() == null) return R.Fail(R.NotLoggedIn);
        var ci = int.TryParse(c["cid"], out var cid) ? c.Store.CircleById(cid) : null;
        if (ci == null) return R.Fail("圈子不存在");
        var members = c.Data.Users.Where(o => o.Cids.Contains(cid) && o.State == 1 && Matches(o, c["search"])).OrderBy(o => o.Id).ToList();
        return R.Ok(new JsonObject
        {
            ["userscount"] = members.Count,
            ["name"] = ci.Name,
            ["img"] = ci.Img,
            ["userlist"] = UsersJson(c.Store, c.Page(members, MembersPage)),
        });
    }

    /// <summary>user/ReadUserInfoSearch {search} (headers): other users whose name, company or mobile holds the text, data [users].</summary>
    static JsonNode ReadUserInfoSearch(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["search"] == "") return R.Fail("请输入搜索内容");
        return R.Ok(UsersJson(c.Store, c.Data.Users.Where(o => o.Id != u.Id && o.State == 1 && Matches(o, c["search"])).OrderBy(o => o.Id).Take(20)));
    }

    /// <summary>ws://newchatapi.example:34568/v1/message/Conn (headers uid, token): the push channel.</summary>
    static async Task Conn(Call c)
    {
        if (!c.Http.WebSockets.IsWebSocketRequest)
        {
            await R.Write(c.Http, R.Fail("需要WebSocket连接"), 400);
            return;
        }
        User u;
        lock (c.Store.Sync) u = c.Caller("token");
        if (u == null)
        {
            await R.Write(c.Http, Denied(c), 401);
            return;
        }
        var ws = await c.Http.WebSockets.AcceptWebSocketAsync();
        await c.Host.Chat.Serve(ws, u.Id, u.Tokenid);
    }
}

/// <summary>The open chat websockets, by user: pushes messages, closes a signed-out user's sockets.</summary>
public sealed class ChatHub
{
    sealed class Conn
    {
        public WebSocket Socket;
        public int Uid;
        public string Token;
        public readonly SemaphoreSlim SendLock = new(1, 1);
    }

    readonly ConcurrentDictionary<Conn, bool> conns = new();

    /// <summary>Number of open sockets of the user.</summary>
    public int Count(int uid) => conns.Keys.Count(k => k.Uid == uid && k.Socket.State == WebSocketState.Open);

    internal async Task Serve(WebSocket ws, int uid, string token)
    {
        var conn = new Conn { Socket = ws, Uid = uid, Token = token };
        conns[conn] = true;
        var buf = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseSent)
            {
                var r = await ws.ReceiveAsync(buf, CancellationToken.None);   // the app sends nothing
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    if (ws.State == WebSocketState.CloseReceived)
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
            }
        }
        catch (Exception) { }
        finally
        {
            conns.TryRemove(conn, out _);
            ws.Dispose();
        }
    }

    /// <summary>Sends one text frame (a ChatMessage JSON) to every open socket of the user.</summary>
    public async Task Send(int uid, JsonNode message)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString(R.Options));
        foreach (var k in conns.Keys.Where(k => k.Uid == uid).ToList())
        {
            await k.SendLock.WaitAsync();
            try { await k.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { k.SendLock.Release(); }
        }
    }

    /// <summary>Closes the user's sockets whose token is not keepToken (null: all of them).</summary>
    public void SignedOut(int uid, string keepToken)
    {
        foreach (var k in conns.Keys.Where(k => k.Uid == uid && k.Token != keepToken).ToList())
            _ = CloseAsync(k);
    }

    public void CloseAll()
    {
        var all = conns.Keys.ToList();
        Task.WaitAll(all.Select(k => CloseAsync(k)).ToArray(), TimeSpan.FromSeconds(3));
        foreach (var k in all) k.Socket.Abort();
    }

    static async Task CloseAsync(Conn k)
    {
        await k.SendLock.WaitAsync();
        try
        {
            if (k.Socket.State == WebSocketState.Open)
                await k.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "signed out", CancellationToken.None);
        }
        catch (Exception) { }
        finally { k.SendLock.Release(); }
    }
}

public sealed class GroupPush
{
    public int Uid { get; set; }
    public int Gid { get; set; }
    public int IsPush { get; set; }
}

public sealed class FriendDelete
{
    public int Uid { get; set; }
    public int FriendUid { get; set; }
    public int LastId { get; set; }                // the chat's newest message when it was deleted
}

// A message waiting for GetOfflineMessage
public sealed class Offline
{
    public int Uid { get; set; }
    public int MessageId { get; set; }
}

public sealed partial class StoreData
{
    public List<Offline> Offline { get; set; }
    public List<GroupPush> GroupPushes { get; set; }
    public List<FriendDelete> FriendDeletes { get; set; }
}
