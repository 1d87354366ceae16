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

    public static void Register()
    {
        Router.Add(Router.ChatHost, "message/GetIndexData", GetIndexData);
        Router.Add(Router.ChatHost, "message/GetOfflineMessage", GetOfflineMessage);
        Router.AddRaw(Router.ChatHost, "message/Conn", Conn);
    }

    /// <summary>The caller by the chat headers uid + token.</summary>
    static User ChatCaller(Call c)
    {
        var token = c.Header("token");
        if (!int.TryParse(c.Header("uid"), out var uid) || token == "") return null;
        var u = c.Store.UserById(uid);
        return u != null && u.Tokenid == token && u.State == 1 ? u : null;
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
        ["IsPush"] = 1,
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
    /// others after lastid. A circle with no message yet gets a greeting row with Id 0 (shown, not stored).
    /// Nickname = the remarks the user set [{TargetUid, NickName}].
    /// </summary>
    static JsonNode GetIndexData(Call c)
    {
        var u = ChatCaller(c);
        if (u == null) return Denied(c);
        int.TryParse(c["lastid"], out var lastid);
        var mine = c.Data.Messages.Where(m => Sees(u, m)).ToList();
        var index = new JsonArray();
        foreach (var ci in c.Store.CirclesOf(u))
        {
            var msgs = mine.Where(m => m.MessageType == GroupMessage && m.Target == ci.Id).ToList();
            int count = msgs.Count(m => m.Id > lastid && m.Source != u.Id && m.ContentType > 0);
            var newest = msgs.OrderByDescending(m => m.Id).FirstOrDefault();
            if (newest != null)
            {
                index.Add(MessageJson(c.Store, newest, u, count));
                continue;
            }
            index.Add(new JsonObject
            {
                ["Id"] = 0,
                ["Source"] = 0,
                ["Target"] = ci.Id,
                ["MessageType"] = GroupMessage,
                ["Content"] = "欢迎加入" + ci.Name + "群",
                ["ContentType"] = ChatText,
                ["SendTime"] = (int)(u.CidsTime > 0 ? u.CidsTime : u.Ctime),
                ["UserInfo"] = "",
                ["GroupInfo"] = GroupJson(c.Store, ci, u).ToJsonString(R.Options),
                ["MessageCount"] = 0,
            });
        }
        foreach (var g in mine.Where(m => m.MessageType == UserMessage)
                     .GroupBy(m => m.Source == u.Id ? m.Target : m.Source))
        {
            var newest = g.OrderByDescending(m => m.Id).First();
            int count = g.Count(m => m.Id > lastid && m.Source != u.Id && m.ContentType > 0);
            index.Add(MessageJson(c.Store, newest, u, count));
        }
        var nick = new JsonArray(c.Data.Nicknames.Where(n => n.Uid == u.Id).Select(n => (JsonNode)new JsonObject
        {
            ["TargetUid"] = n.TargetUid,
            ["NickName"] = n.NickName,
        }).ToArray());
        return new JsonObject { ["Code"] = 1, ["Nickname"] = nick, ["IndexData"] = index };
    }

    /// <summary>message/GetOfflineMessage {cmid}: ChatData = the user's messages with Id > cmid, oldest first.</summary>
    static JsonNode GetOfflineMessage(Call c)
    {
        var u = ChatCaller(c);
        if (u == null) return Denied(c);
        int.TryParse(c["cmid"], out var cmid);
        var list = c.Data.Messages.Where(m => m.Id > cmid && Sees(u, m)).OrderBy(m => m.Id)
            .Select(m => (JsonNode)MessageJson(c.Store, m, u)).ToArray();
        return new JsonObject { ["Code"] = 1, ["ChatData"] = new JsonArray(list) };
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
        lock (c.Store.Sync) u = ChatCaller(c);
        if (u == null)
        {
            await R.Write(c.Http, new JsonObject { ["Code"] = 0, ["Error"] = "用户未登录" }, 401);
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
