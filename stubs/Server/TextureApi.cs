// Replacement for the app's servers (stubs/Server): material certificates (材质书) and their drawn pictures.
using System.Text.Json.Nodes;

namespace EllavioServer;

// texture/*: material certificates (材质书) by type (1: chosen down to the 规格, 2: down to the 品名), the
// form of each trade, and on textureapi.mall.example CreateTexture.ashx (the filled certificate drawn as
// a PNG, served at its URL) and DelImg.ashx.

public sealed class TextureSteel
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Pinyin { get; set; } = "";
}

public sealed class TextureTrade
{
    public int Id { get; set; }
    public int Stid { get; set; }
    public int Type { get; set; }
    public string Name { get; set; } = "";
    public string Pinyin { get; set; } = "";
}

public sealed class TextureStandard
{
    public int Id { get; set; }
    public int Tid { get; set; }
    public string Content { get; set; } = "";
}

// The certificate form of some trades: key -> {name, value} (one field) or [{name, value}, ...] (one per row).
public sealed class TextureForm
{
    public List<int> Tids { get; set; } = new();
    public JsonObject Data { get; set; } = new();
}

public sealed partial class StoreData
{
    public List<TextureSteel> TextureSteels { get; set; }
    public List<TextureTrade> TextureTrades { get; set; }
    public List<TextureStandard> TextureStandards { get; set; }
    public List<TextureForm> TextureForms { get; set; }
}

public static class TextureApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "texture/GetOfferSteelByType", GetOfferSteelByType);
        Router.Add(Router.Api, "texture/GetOfferTradeByType", GetOfferTradeByType);
        Router.Add(Router.Api, "texture/GetTextureStandardByType", GetTextureStandardByType);
        Router.Add(Router.Api, "texture/GetOffer", GetOffer);
        Router.Add(Router.Texture, "CreateTexture.ashx", CreateTexture);
        Router.Add(Router.Texture, "DelImg.ashx", DelImg);
    }

    static JsonArray Named(IEnumerable<(int id, string name, string pinyin)> rows) =>
        new(rows.Select(r => (JsonNode)new JsonObject { ["id"] = r.id, ["name"] = r.name, ["pinyin"] = r.pinyin }).ToArray());

    /// <summary>texture/GetOfferSteelByType {type}: the mills with trades of that type.</summary>
    static JsonNode GetOfferSteelByType(Call c) =>
        R.Ok(Named(c.Data.TextureSteels.Where(s => c.Data.TextureTrades.Any(t => t.Stid == s.Id && t.Type == c.Int("type")))
            .OrderBy(s => s.Id).Select(s => (s.Id, s.Name, s.Pinyin))));

    /// <summary>texture/GetOfferTradeByType {type, stid}: the mill's trades of that type.</summary>
    static JsonNode GetOfferTradeByType(Call c) =>
        R.Ok(Named(c.Data.TextureTrades.Where(t => t.Stid == c.Int("stid") && t.Type == c.Int("type"))
            .OrderBy(t => t.Id).Select(t => (t.Id, t.Name, t.Pinyin))));

    /// <summary>texture/GetTextureStandardByType {type, stid, tid}: the trade's 规格 {id, content}.</summary>
    static JsonNode GetTextureStandardByType(Call c)
    {
        var trade = c.Data.TextureTrades.FirstOrDefault(t => t.Id == c.Int("tid") && t.Stid == c.Int("stid") && t.Type == c.Int("type"));
        return R.Ok(new JsonArray(c.Data.TextureStandards.Where(s => trade != null && s.Tid == trade.Id).OrderBy(s => s.Id)
            .Select(s => (JsonNode)new JsonObject { ["id"] = s.Id, ["content"] = s.Content }).ToArray()));
    }

    static TextureForm FormOf(Call c, int tid) => c.Data.TextureForms.FirstOrDefault(f => f.Tids.Contains(tid));

    /// <summary>texture/GetOffer {stid, tid, sid}: {status, arrayleng (rows), data: the trade's form}.</summary>
    static JsonNode GetOffer(Call c)
    {
        var trade = c.Data.TextureTrades.FirstOrDefault(t => t.Id == c.Int("tid") && t.Stid == c.Int("stid"));
        var form = trade == null ? null : FormOf(c, trade.Id);
        if (form == null) return R.Fail("暂无该材质书数据");
        var reply = R.Ok(form.Data.DeepClone());
        reply["arrayleng"] = form.Data.Select(f => f.Value is JsonArray a ? a.Count : 0).DefaultIfEmpty(0).Max();
        return reply;
    }

    /// <summary>
    /// CreateTexture.ashx {stid, tid, sid, type, uid, one value per form key (rows joined by ",")}: the
    /// certificate (mill, trade, 规格, then each field's name and value) drawn as a PNG. data: its URL.
    /// Every field must be filled.
    /// </summary>
    static JsonNode CreateTexture(Call c)
    {
        var trade = c.Data.TextureTrades.FirstOrDefault(t => t.Id == c.Int("tid") && t.Stid == c.Int("stid"));
        var form = trade == null ? null : FormOf(c, trade.Id);
        if (form == null) return R.Fail("暂无该材质书数据");
        var lines = new List<string>
        {
            "材质书",
            "钢厂：" + c.Data.TextureSteels.First(s => s.Id == trade.Stid).Name,
            "品名：" + trade.Name,
        };
        var standard = c.Data.TextureStandards.FirstOrDefault(s => s.Id == c.Int("sid") && s.Tid == trade.Id);
        if (standard != null) lines.Add("规格：" + standard.Content);
        foreach (var field in form.Data)
        {
            var fields = field.Value is JsonArray rows ? rows.ToList() : new List<JsonNode> { field.Value };
            var values = c[field.Key].Split(',');
            for (int i = 0; i < fields.Count; i++)
            {
                string name = (string)fields[i]["name"], value = i < values.Length ? values[i].Trim() : "";
                if (value == "") return R.Fail("请填写" + name);
                lines.Add(name + "：" + value);
            }
        }
        return R.Ok(Picture(c, "texture_", lines));
    }

    /// <summary>DelImg.ashx {img} or {imgs: ["a.png", ...]}: deletes certificate images.</summary>
    static JsonNode DelImg(Call c)
    {
        var names = c.Has("imgs") ? JsonNode.Parse(c["imgs"]).AsArray().Select(n => (string)n).ToList() : new List<string> { c["img"] };
        int deleted = 0;
        foreach (var name in names.Select(Path.GetFileName).Where(n => n.StartsWith("texture_")))
        {
            var path = Path.Combine(c.Store.DataDir, "files", name);
            if (File.Exists(path)) { File.Delete(path); deleted++; }
        }
        return deleted > 0 ? R.Ok() : R.Fail("图片不存在");
    }

    /// <summary>
    /// A plain PNG of the lines (no text rendering: one ink bar a line, as long as its text), the lines
    /// themselves in its text chunk; stored under files/ and served at its URL.
    /// </summary>
    internal static string Picture(Call c, string prefix, List<string> lines)
    {
        const int w = 480, lineH = 24, pad = 16;
        int h = pad * 2 + lines.Count * lineH;
        var px = new byte[w * h * 3];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int line = (y - pad) / lineH, inLine = (y - pad) % lineH;
                bool bar = y >= pad && line < lines.Count && inLine >= 6 && inLine < 18 && x >= pad && x < pad + Math.Min(w - 2 * pad, lines[line].Length * 12);
                int i = (y * w + x) * 3;
                px[i] = px[i + 1] = px[i + 2] = bar ? (byte)60 : (byte)255;
            }
        var name = prefix + Guid.NewGuid().ToString("N") + ".png";
        Directory.CreateDirectory(Path.Combine(c.Store.DataDir, "files"));
        File.WriteAllBytes(Path.Combine(c.Store.DataDir, "files", name), Images.Png(w, h, px, string.Join("\n", lines)));
        return Images.Url(name);
    }
}
