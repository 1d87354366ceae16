// Replacement for the app's servers (stubs/Server): collections (收藏).
using System.Text.Json.Nodes;

namespace EllavioServer;

// collect/*: a user's collections (收藏): news (type 1 article, 2 photo set, 3 voice) and texts (20).
public sealed class Collect
{
    public int Id { get; set; }
    public int Uid { get; set; }
    public int Type { get; set; }
    public int Linkid { get; set; }                // the article for types 1-3, else 0
    public string Name { get; set; } = "";
    public string Img { get; set; } = "";
    public string Content { get; set; } = "";
    public long Ctime { get; set; }
}

public sealed partial class StoreData
{
    public List<Collect> Collects { get; set; }
}

public static class CollectApi
{
    const int PageSize = 10;

    public static void Register()
    {
        Router.Add(Router.Api, "collect/GetAllCollect", GetAllCollect);
        Router.Add(Router.Api, "collect/AddCollect", AddCollect);
        Router.Add(Router.Api, "collect/DelCollect", DelCollect);
    }

    /// <summary>collect/GetAllCollect {search, maxid}: the caller's collections below maxid (0: from the newest) whose name or content holds search.</summary>
    static JsonNode GetAllCollect(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        int.TryParse(c["maxid"], out var maxid);
        var search = c["search"];
        var rows = c.Data.Collects
            .Where(x => x.Uid == u.Id && (maxid <= 0 || x.Id < maxid) && (search == "" || x.Name.Contains(search) || x.Content.Contains(search)))
            .OrderByDescending(x => x.Id).Take(PageSize)
            .Select(x => (JsonNode)new JsonObject
            {
                ["id"] = x.Id, ["uid"] = x.Uid, ["ctime"] = x.Ctime.ToString(), ["content"] = x.Content,
                ["name"] = x.Name, ["img"] = x.Img, ["type"] = x.Type, ["linkid"] = x.Linkid,
            });
        return R.Ok(new JsonArray(rows.ToArray()));
    }

    /// <summary>collect/AddCollect {type, linkid, name, img, content}: data = the collection's id (the same one when already collected).</summary>
    static JsonNode AddCollect(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (!int.TryParse(c["type"], out var type)) return R.Fail("收藏类型错误");
        int.TryParse(c["linkid"], out var linkid);
        if (c["content"] == "") return R.Fail("收藏内容不能为空");
        var old = linkid > 0 ? c.Data.Collects.FirstOrDefault(x => x.Uid == u.Id && x.Type == type && x.Linkid == linkid) : null;
        if (old != null) return R.Ok(old.Id);
        var row = new Collect
        {
            Id = c.Data.Collects.Count == 0 ? 1 : c.Data.Collects.Max(x => x.Id) + 1,
            Uid = u.Id, Type = type, Linkid = linkid, Name = c["name"], Img = c["img"], Content = c["content"], Ctime = Store.Now,
        };
        c.Data.Collects.Add(row);
        c.Dirty = true;
        return R.Ok(row.Id);
    }

    /// <summary>collect/DelCollect {id}: removes the caller's collection.</summary>
    static JsonNode DelCollect(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var row = c.Data.Collects.FirstOrDefault(x => x.Uid == u.Id && x.Id.ToString() == c["id"]);
        if (row == null) return R.Fail("收藏不存在");
        c.Data.Collects.Remove(row);
        c.Dirty = true;
        return R.Ok(row.Id);
    }
}
