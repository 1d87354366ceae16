// Replacement for the app's servers (stubs/Server): app info, the upgrade check and the start adverts.
using System.Text.Json.Nodes;

namespace EllavioServer;

// appinfo/*: the newest app version (upgrade prompt) and the start-up adverts.
public sealed class AppInfo
{
    public string Lastversion { get; set; } = "";  // newest version
    public string Minver { get; set; } = "";       // below it: full install, else hot update
    public string Minallow { get; set; } = "";     // at or below it: the upgrade cannot be put off
    public string Title { get; set; } = "";
    public string Content { get; set; } = "";
    public string Fileurl { get; set; } = "";
    public string Installurl { get; set; } = "";
    public int Action { get; set; }
}

public sealed class Advert
{
    public int Ptime { get; set; }                 // seconds shown
    public int Ctime { get; set; }                 // seconds before it can be skipped
    public string Img { get; set; } = "";
    public string Url { get; set; } = "";
}

public sealed partial class StoreData
{
    public AppInfo AppInfo { get; set; }
    public List<Advert> Adverts { get; set; }
}

public static class AppInfoApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "appinfo/GetInfo", GetInfo);
        Router.Add(Router.Api, "appinfo/GetAdverts", GetAdverts);
    }

    /// <summary>-1, 0, 1 as version a is older than, the same as, newer than b ("2.1.0").</summary>
    static int Compare(string a, string b)
    {
        int[] Parts(string v) => v.Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
        var x = Parts(a);
        var y = Parts(b);
        for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            int d = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
            if (d != 0) return d;
        }
        return 0;
    }

    /// <summary>appinfo/GetInfo {version, devid, os}: the upgrade when the app's version is older than the newest.</summary>
    static JsonNode GetInfo(Call c)
    {
        var info = c.Data.AppInfo;
        if (info == null || Compare(c["version"], info.Lastversion) >= 0) return R.Fail("已是最新版本");
        return R.Ok(new JsonObject
        {
            ["Title"] = info.Title, ["Content"] = info.Content, ["Lastversion"] = info.Lastversion, ["Minver"] = info.Minver,
            ["Minallow"] = info.Minallow, ["Fileurl"] = info.Fileurl, ["Installurl"] = info.Installurl, ["Action"] = info.Action,
        });
    }

    /// <summary>appinfo/GetAdverts: data [{ptime, ctime, img, url}].</summary>
    static JsonNode GetAdverts(Call c) =>
        R.Ok(new JsonArray(c.Data.Adverts.Select(a => (JsonNode)new JsonObject { ["ptime"] = a.Ptime, ["ctime"] = a.Ctime, ["img"] = a.Img, ["url"] = a.Url }).ToArray()));
}
