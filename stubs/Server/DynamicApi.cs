// Replacement for the app's servers (stubs/Server): posts (圈子动态): feed, likes, notices.
using System.Text.Json.Nodes;

namespace EllavioServer;

// circledynamic/*: the post feed of the circles (圈子动态). A post goes to its author's first circle; a
// user's feed is the posts of the circles they follow (and their own). Likes (赞) make a notice for the
// post's author, unread until circledynamic/UpNewsDunamicState.
public sealed class Post
{
    public int Id { get; set; }
    public int Uid { get; set; }
    public int Cid { get; set; }
    public string Content { get; set; } = "";
    public string Imgs { get; set; } = "";          // "small,big|small,big"
    public string Link { get; set; } = "";
    public long Ctime { get; set; }
    public int Isdel { get; set; }
}

public sealed class Praise
{
    public int Did { get; set; }
    public int Uid { get; set; }
    public long Time { get; set; }
}

public sealed class PostNotice
{
    public int Id { get; set; }
    public int Uid { get; set; }                    // the post's author, who is told
    public int FromUid { get; set; }                // who liked it
    public int Did { get; set; }
    public long Ctime { get; set; }
    public bool Read { get; set; }
}

public sealed partial class StoreData
{
    public List<Post> Posts { get; set; }
    public List<Praise> Praises { get; set; }
    public List<PostNotice> PostNotices { get; set; }
}

public static class DynamicApi
{
    const int PageSize = 10;

    public static void Register()
    {
        foreach (var (action, handler) in new (string, Func<Call, JsonNode>)[]
        {
            ("GetDunamicNew", GetDunamicNew), ("GetDunamicUserNew", GetDunamicUserNew), ("AddDynamic", AddDynamic),
            ("DelDynamic", DelDynamic), ("AddDunamicPraise", AddDunamicPraise), ("DelDunamicPraise", DelDunamicPraise),
            ("GetNewsDunamic", GetNewsDunamic), ("UpNewsDunamicState", UpNewsDunamicState),
        })
            Router.Add(Router.Api, "circledynamic/" + action, handler);
    }

    static string Time(long t) => DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>A user's avatar, null when none is set (the app shows its own default then).</summary>
    static string Img(User u) => string.IsNullOrEmpty(u?.Img) ? null : u.Img;

    /// <summary>A post as the app's DynamicMessage, seen by viewer.</summary>
    static JsonObject PostJson(Call c, Post p, User viewer)
    {
        var author = c.Store.UserById(p.Uid);
        var likes = c.Data.Praises.Where(z => z.Did == p.Id).OrderBy(z => z.Time).ToList();
        return new JsonObject
        {
            ["id"] = p.Id, ["uid"] = p.Uid, ["cid"] = p.Cid, ["content"] = p.Content, ["imgs"] = p.Imgs, ["link"] = p.Link,
            ["createtime"] = Time(p.Ctime), ["isdel"] = p.Isdel, ["img"] = Img(author), ["name"] = author?.Name ?? "",
            ["zan"] = likes.Any(z => z.Uid == viewer.Id),
            ["zanlist"] = new JsonArray(likes.Select(z => (JsonNode)new JsonObject
            {
                ["uid"] = z.Uid, ["rzname"] = c.Store.UserById(z.Uid)?.Name ?? "", ["time"] = z.Time, ["cid"] = p.Cid,
            }).ToArray()),
        };
    }

    /// <summary>One page of posts, newest first, below did (0: from the newest).</summary>
    static JsonNode Page(Call c, User viewer, Func<Post, bool> shown)
    {
        int.TryParse(c["did"], out var did);
        var rows = c.Data.Posts.Where(p => p.Isdel == 0 && (did <= 0 || p.Id < did) && shown(p))
            .OrderByDescending(p => p.Id).Take(PageSize).Select(p => (JsonNode)PostJson(c, p, viewer));
        return R.Ok(new JsonArray(rows.ToArray()));
    }

    /// <summary>circledynamic/GetDunamicNew {did, uid}: the caller's feed.</summary>
    static JsonNode GetDunamicNew(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        return Page(c, u, p => p.Uid == u.Id || u.Cids.Contains(p.Cid));
    }

    /// <summary>circledynamic/GetDunamicUserNew {ruid, cuid, did}: the posts of user ruid.</summary>
    static JsonNode GetDunamicUserNew(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        return Page(c, u, p => p.Uid.ToString() == c["ruid"]);
    }

    /// <summary>circledynamic/AddDynamic {uid, content, imgs, link}: {status, did}.</summary>
    static JsonNode AddDynamic(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["content"] == "") return R.Fail("请输入内容");
        if (u.Cids.Count == 0) return R.Fail("请先加入圈子");
        var p = new Post
        {
            Id = c.Data.Posts.Count == 0 ? 1 : c.Data.Posts.Max(x => x.Id) + 1,
            Uid = u.Id, Cid = u.Cids[0], Content = c["content"], Imgs = c["imgs"], Link = c["link"], Ctime = Store.Now,
        };
        c.Data.Posts.Add(p);
        c.Dirty = true;
        var reply = R.Ok(p.Id);
        reply["did"] = p.Id;
        return reply;
    }

    static Post Find(Call c, string id) => c.Data.Posts.FirstOrDefault(p => p.Isdel == 0 && p.Id.ToString() == id);

    /// <summary>circledynamic/DelDynamic {did}: only the author deletes a post.</summary>
    static JsonNode DelDynamic(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var p = Find(c, c["did"]);
        if (p == null) return R.Fail("动态不存在");
        if (p.Uid != u.Id) return R.Fail("只能删除自己的动态");
        p.Isdel = 1;
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>circledynamic/AddDunamicPraise {uid, cid = the post's id}: the caller likes it; its author gets a notice.</summary>
    static JsonNode AddDunamicPraise(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var p = Find(c, c["cid"]);
        if (p == null) return R.Fail("动态不存在");
        if (c.Data.Praises.Any(z => z.Did == p.Id && z.Uid == u.Id)) return R.Fail("您已经赞过了");
        c.Data.Praises.Add(new Praise { Did = p.Id, Uid = u.Id, Time = Store.Now });
        if (p.Uid != u.Id)
            c.Data.PostNotices.Add(new PostNotice
            {
                Id = c.Data.PostNotices.Count == 0 ? 1 : c.Data.PostNotices.Max(n => n.Id) + 1,
                Uid = p.Uid, FromUid = u.Id, Did = p.Id, Ctime = Store.Now,
            });
        c.Dirty = true;
        return R.Ok(p.Id);
    }

    /// <summary>circledynamic/DelDunamicPraise {cid = the post's id}: the caller takes the like back.</summary>
    static JsonNode DelDunamicPraise(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c.Data.Praises.RemoveAll(z => z.Did.ToString() == c["cid"] && z.Uid == u.Id) == 0) return R.Fail("您还没有赞过");
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>circledynamic/GetNewsDunamic {uid}: the caller's unread notices, newest first, as a bare array of DynamicInfo.</summary>
    static JsonNode GetNewsDunamic(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var rows = c.Data.PostNotices.Where(n => n.Uid == u.Id && !n.Read).OrderByDescending(n => n.Id)
            .Select(n => (n, from: c.Store.UserById(n.FromUid), post: c.Data.Posts.FirstOrDefault(p => p.Id == n.Did)))
            .Where(x => x.post != null && x.post.Isdel == 0)
            .Select(x => (JsonNode)new JsonObject
            {
                ["id"] = x.post.Id, ["uid"] = x.n.FromUid, ["cid"] = x.post.Cid, ["createtime"] = Time(x.n.Ctime),
                ["img"] = Img(x.from), ["name"] = x.from?.Name ?? "", ["sex"] = x.from?.Sex ?? 1, ["dynamic"] = PostJson(c, x.post, u),
            });
        return new JsonArray(rows.ToArray());
    }

    /// <summary>circledynamic/UpNewsDunamicState: the caller has read their notices.</summary>
    static JsonNode UpNewsDunamicState(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        foreach (var n in c.Data.PostNotices.Where(n => n.Uid == u.Id)) n.Read = true;
        c.Dirty = true;
        return R.Ok();
    }
}
