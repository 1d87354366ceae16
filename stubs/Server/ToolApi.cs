// Replacement for the app's servers (stubs/Server): tools: steel mills, trades, standards, storehouses, the drawn quote sheets.
using System.Text.Json.Nodes;

namespace EllavioServer;

// tools/* (steel mills, trades, standards, 理重 values, the 型材/板材/管材 formulas), storehouse/* and
// offer/* (the quote and totals pictures, drawn from the data the app sends and served back by URL).

public sealed class ToolSteel
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Pinyin { get; set; } = "";
    public string Zimu { get; set; } = "";         // initials of the pinyin (Select searches them)
}

// typeid 1 建材 (理重 by mill and standard), 2 型材, 3 板材, 4 管材 (理重 from the formula fields, in the
// app's TradeTid form: showvals/calcvals separated by a literal "\t", weight a formula over the calcvals
// or, with isval 1, JSON {spec: 理重}; uinputs JSON {key: label}; sumweight over weight/N, sumnum over
// weight/total, both also over the uinputs keys).
public sealed class ToolTrade
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Pinyin { get; set; } = "";
    public string Zimu { get; set; } = "";
    public string Weightunit { get; set; } = "";
    public int Typeid { get; set; }
    public int Isval { get; set; }
    public string Showvals { get; set; } = "";
    public string Calcvals { get; set; } = "";
    public string Weight { get; set; } = "";
    public string Uinputs { get; set; } = "";
    public string Sumweight { get; set; } = "";
    public string Sumnum { get; set; } = "";
}

public sealed class ToolStandard
{
    public int Id { get; set; }
    public string Content { get; set; } = "";
}

// 理重 of one mill/trade/standard, and when it was last updated (unix seconds)
public sealed class LizhongVal
{
    public int Stid { get; set; }
    public int Tid { get; set; }
    public int Sid { get; set; }
    public double Lizhong { get; set; }
    public long Uptime { get; set; }
}

public sealed class ToolStoreHouse
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Pinyin { get; set; } = "";
}

public sealed partial class StoreData
{
    public List<ToolSteel> Steels { get; set; }
    public List<ToolTrade> Trades { get; set; }
    public List<ToolStandard> Standards { get; set; }
    public List<LizhongVal> Lizhongs { get; set; }
    public List<ToolStoreHouse> StoreHouses { get; set; }
}

public static class ToolApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "tools/GatAllSteel", c => R.Ok(Steels(c.Data.Steels)));
        Router.Add(Router.Api, "tools/GetCumulativeSteel", c => R.Ok(Steels(c.Data.Steels.Where(s => c.Data.Lizhongs.Any(l => l.Stid == s.Id)))));
        Router.Add(Router.Api, "tools/GetAllTrade", c => R.Ok(Trades(c.Data.Trades)));
        Router.Add(Router.Api, "tools/GetCumulativeTrade", GetCumulativeTrade);
        Router.Add(Router.Api, "tools/GetCumulativeStandard", GetCumulativeStandard);
        Router.Add(Router.Api, "tools/GetLizhongVals", GetLizhongVals);
        Router.Add(Router.Api, "tools/GetAllTradeByType", GetAllTradeByType);
        Router.Add(Router.Api, "tools/GetTradeByTid", GetTradeByTid);
        Router.Add(Router.Api, "storehouse/GetStoreHouse", c => R.Ok(new JsonArray(c.Data.StoreHouses.Select(s =>
            (JsonNode)new JsonObject { ["id"] = s.Id, ["name"] = s.Name, ["pinyin"] = s.Pinyin }).ToArray())));
        Router.Add(Router.Api, "offer/GetQuotationState", c => R.Ok());
        Router.Add(Router.Api, "offer/LoadOfferImgNew", LoadOfferImgNew);
        Router.Add(Router.Api, "offer/LoadCumulativeImg", LoadCumulativeImg);
        Router.Add(Router.Api, "offer/RemoveImg", RemoveImg);
    }

    public static JsonArray Steels(IEnumerable<ToolSteel> steels) =>
        new(steels.Select(s => (JsonNode)new JsonObject { ["id"] = s.Id, ["name"] = s.Name, ["pinyin"] = s.Pinyin, ["zimu"] = s.Zimu }).ToArray());

    public static JsonArray Trades(IEnumerable<ToolTrade> trades) =>
        new(trades.Select(t => (JsonNode)new JsonObject { ["id"] = t.Id, ["name"] = t.Name, ["pinyin"] = t.Pinyin, ["zimu"] = t.Zimu, ["weightunit"] = t.Weightunit }).ToArray());

    public static JsonArray Standards(IEnumerable<ToolStandard> standards) =>
        new(standards.Select(s => (JsonNode)new JsonObject { ["id"] = s.Id, ["content"] = s.Content }).ToArray());

    /// <summary>tools/GetCumulativeTrade {stid}: the trades with 理重 values at this mill.</summary>
    static JsonNode GetCumulativeTrade(Call c)
    {
        int stid = c.Int("stid");
        return R.Ok(Trades(c.Data.Trades.Where(t => c.Data.Lizhongs.Any(l => l.Stid == stid && l.Tid == t.Id))));
    }

    /// <summary>tools/GetCumulativeStandard {stid, tid}: the standards with 理重 values for this mill and trade.</summary>
    static JsonNode GetCumulativeStandard(Call c)
    {
        int stid = c.Int("stid"), tid = c.Int("tid");
        return R.Ok(Standards(c.Data.Standards.Where(s => c.Data.Lizhongs.Any(l => l.Stid == stid && l.Tid == tid && l.Sid == s.Id))));
    }

    /// <summary>tools/GetLizhongVals {stid, tid, sid}: [{lizhong, uptime}], the latest first.</summary>
    static JsonNode GetLizhongVals(Call c)
    {
        int stid = c.Int("stid"), tid = c.Int("tid"), sid = c.Int("sid");
        var vals = c.Data.Lizhongs.Where(l => l.Stid == stid && l.Tid == tid && l.Sid == sid).OrderByDescending(l => l.Uptime).ToList();
        if (vals.Count == 0) return R.Fail("暂无理重数据");
        return R.Ok(new JsonArray(vals.Select(l => (JsonNode)new JsonObject { ["lizhong"] = l.Lizhong, ["uptime"] = l.Uptime }).ToArray()));
    }

    /// <summary>tools/GetAllTradeByType {typeid}: 2 型材, 3 板材, 4 管材.</summary>
    static JsonNode GetAllTradeByType(Call c)
    {
        int typeid = c.Int("typeid");
        return R.Ok(Trades(c.Data.Trades.Where(t => t.Typeid == typeid && typeid > 1)));
    }

    /// <summary>tools/GetTradeByTid {tid}: the trade's fields and formulas (TradeTid).</summary>
    static JsonNode GetTradeByTid(Call c)
    {
        int tid = c.Int("tid");
        var t = c.Data.Trades.FirstOrDefault(x => x.Id == tid && x.Typeid > 1);
        if (t == null) return R.Fail("品名不存在");
        return R.Ok(new JsonObject
        {
            ["isval"] = t.Isval,
            ["typeid"] = t.Typeid,
            ["showvals"] = t.Showvals,
            ["calcvals"] = t.Calcvals,
            ["weight"] = t.Weight,
            ["uinputs"] = t.Uinputs,
            ["sumweight"] = t.Sumweight,
            ["sumnum"] = t.Sumnum,
        });
    }

    // ---- offer/*: pictures ----

    static readonly string[] Templates = { "航天", "健康", "中国风", "夜晚", "圣诞" };

    static string Text(JsonNode n) =>
        n == null ? "" : n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n.ToJsonString();

    static JsonNode ParseText(Call c, out string error)
    {
        error = null;
        try { return JsonNode.Parse(c["text"]) as JsonObject ?? throw new FormatException(); }
        catch (Exception) { error = "数据格式错误"; return null; }
    }

    /// <summary>offer/LoadOfferImgNew {text: QuoteDataCache JSON}: the quote sheet picture; data = its URL.</summary>
    static JsonNode LoadOfferImgNew(Call c)
    {
        var q = ParseText(c, out var error);
        if (q == null) return R.Fail(error);
        var rows = q["datas"] as JsonArray;
        if (rows == null || rows.Count == 0) return R.Fail("请添加报价");
        int.TryParse(Text(q["img"]), out var tpl);
        tpl = Math.Clamp(tpl, 1, Templates.Length) - 1;
        var lines = new List<string> { "报价单(" + Templates[tpl] + ")", "公司：" + Text(q["company"]), "电话：" + Text(q["mobile"]) };
        int no = 1;
        foreach (var d in rows)
            lines.Add(no++ + ". " + string.Join(" ", new[] { "steelv", "trade", "standard", "storehouse" }.Select(k => Text(d?[k]))) + " " + Text(d?["price"]));
        if (Text(q["remark"]).Length > 0) lines.Add("备注：" + Text(q["remark"]));
        return R.Ok(TextureApi.Picture(c, "offer_", lines));
    }

    /// <summary>offer/LoadCumulativeImg {text: {lasttime, totalnum, totalweight, datas}}: the totals picture; data = its URL.</summary>
    static JsonNode LoadCumulativeImg(Call c)
    {
        var t = ParseText(c, out var error);
        if (t == null) return R.Fail(error);
        var rows = t["datas"] as JsonArray;
        if (rows == null || rows.Count == 0) return R.Fail("当前理重数据为空");
        var lines = new List<string> { "货物累计" };
        foreach (var d in rows)
            lines.Add(string.Join(" ", new[] { Text(d?["no"]) + ".", Text(d?["steelv"]), Text(d?["trade"]), Text(d?["standard"]) }.Where(s => s.Length > 0))
                      + " " + Text(d?["num"]) + "件 " + Text(d?["weight"]) + "吨");
        lines.Add("合计：" + Text(t["totalnum"]) + "件 " + Text(t["totalweight"]) + "吨");
        return R.Ok(TextureApi.Picture(c, "cumulative_", lines));
    }

    /// <summary>offer/RemoveImg {filename}: deletes a picture this part drew.</summary>
    static JsonNode RemoveImg(Call c)
    {
        var name = Path.GetFileName(c["filename"]);
        var path = Path.Combine(c.Store.DataDir, "files", name);
        if (!(name.StartsWith("offer_") || name.StartsWith("cumulative_")) || !File.Exists(path)) return R.Fail("图片不存在");
        File.Delete(path);
        return R.Ok();
    }
}
