// Replacement for the app's servers (stubs/Server): news: channels, articles, fast news, search, likes.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace EllavioServer;

// News (热点): channels, articles (text, photo set, voice, video), fast news, search, likes and read
// counts; the Baidu token and the text-to-speech stand-in; the news site's pictures and voice files.
public sealed class Channel
{
    public int Id { get; set; }                    // 0 首页, 109 快讯, 122 原声, 123 视频
    public string Name { get; set; } = "";
    public int Ordernum { get; set; }
}

public sealed class NewsArticle
{
    public int Id { get; set; }
    public int Tid { get; set; }                   // channel
    public string Title { get; set; } = "";
    public string Source { get; set; } = "";
    public string Author { get; set; } = "";
    public string Content { get; set; } = "";      // HTML; photo set: [{url,desc}]; voice: audio URL
    public string Img { get; set; } = "";          // voice: "cover,background"
    public int Isimg { get; set; }                 // 2 photo set, 3 voice, else article
    public int Showtype { get; set; }              // 2 big picture, 3 voice
    public bool Toutiao { get; set; }              // headline row on 首页
    public bool Carousel { get; set; }             // picture carousel on 首页
    public long Retime { get; set; }
    public long Uptime { get; set; }
    public int Readcount { get; set; }
    public int Likecount { get; set; }
    public int Sharecount { get; set; }
}

public sealed class FastNews
{
    public int Id { get; set; }
    public string Context { get; set; } = "";
    public long Publishtime { get; set; }
}

public sealed partial class StoreData
{
    public List<Channel> Channels { get; set; }
    public List<NewsArticle> Articles { get; set; }
    public List<FastNews> FastNews { get; set; }
    public List<string> HotKeys { get; set; }
    public Dictionary<string, long> BaiduTokens { get; set; }  // token -> expires
}

public static class NewsApi
{
    const int PageSize = 10;
    const string News = "news.example";

    public static void Register()
    {
        foreach (var a in new Func<Call, JsonNode>[] { GetAllClass, GetArticleList2, GetCMSContent1, GetArticleSearch, GetHotsearch,
                     GetArticleByID, UpReadArticleCount, GetFiveArticle, GetContentText, Praise, DelPraise, UpShareArticleCount })
            Router.Add(Router.Api, "article/" + a.Method.Name, a);
        Router.Add(Router.Api, "baidu/GetOauth", GetOauth);
        Router.AddRaw(Router.Tts, "text2audio", Text2Audio);
        Router.AddRaw(News, "static/*", Static);
        Router.AddRaw(News, "article", Article);
    }

    /// <summary>The row every list reads (NewsListItem).</summary>
    static JsonObject Row(NewsArticle a) => new()
    {
        ["id"] = a.Id, ["title"] = a.Title, ["img"] = a.Img, ["source"] = a.Source, ["retime"] = a.Retime, ["uptime"] = a.Uptime,
        ["likecount"] = a.Likecount, ["isimg"] = a.Isimg, ["showtype"] = a.Showtype, ["randomread"] = a.Readcount,
    };

    static JsonArray Rows(IEnumerable<NewsArticle> list) => new(list.Select(a => (JsonNode)Row(a)).ToArray());

    static IEnumerable<NewsArticle> Newest(IEnumerable<NewsArticle> list) => list.OrderByDescending(a => a.Retime).ThenByDescending(a => a.Id);

    static NewsArticle Find(Call c) => c.Data.Articles.FirstOrDefault(a => a.Id == c.Int("aid"));

    /// <summary>article/GetAllClass: data [{id, name, ordernum}].</summary>
    static JsonNode GetAllClass(Call c) =>
        R.Ok(new JsonArray(c.Data.Channels.OrderBy(ch => ch.Ordernum)
            .Select(ch => (JsonNode)new JsonObject { ["id"] = ch.Id, ["name"] = ch.Name, ["ordernum"] = ch.Ordernum }).ToArray()));

    /// <summary>
    /// article/GetArticleList2 {tid, aid, retime, longitude, latitude}: the channel's rows ("tuji") after the
    /// row (aid, retime), newest first; 0/0 = first page, which on 首页 also carries the voice strip
    /// ("audios"), the headlines ("toutiao") and the carousel ("data"). lastid/lastretime echo the cursor.
    /// </summary>
    static JsonNode GetArticleList2(Call c)
    {
        int tid = c.Int("tid"), aid = c.Int("aid");
        long retime = c.Int("retime");
        var all = c.Data.Articles;
        var rows = Newest(tid == 0 ? all.Where(a => a.Isimg != 3) : all.Where(a => a.Tid == tid));
        if (aid > 0) rows = rows.Where(a => a.Retime < retime || (a.Retime == retime && a.Id < aid));
        var reply = R.Ok();
        reply["tid"] = tid;
        reply["lastid"] = aid;
        reply["lastretime"] = retime;
        reply["tuji"] = Rows(rows.Take(PageSize));
        if (tid == 0 && aid == 0)
        {
            reply["audios"] = Rows(Newest(all.Where(a => a.Isimg == 3)).Take(3));
            reply["toutiao"] = Rows(Newest(all.Where(a => a.Toutiao)));
            reply["data"] = Rows(Newest(all.Where(a => a.Carousel)));
        }
        return reply;
    }

    /// <summary>
    /// article/GetCMSContent1 {page}: fast news, newest first, PageSize a page; a {dtDay} row comes before
    /// the first item of each day.
    /// </summary>
    static JsonNode GetCMSContent1(Call c)
    {
        int page = Math.Max(1, c.Int("page"));
        var all = c.Data.FastNews.OrderByDescending(f => f.Publishtime).ThenByDescending(f => f.Id).ToList();
        static string Day(FastNews f) => DateTimeOffset.FromUnixTimeSeconds(f.Publishtime).ToLocalTime().ToString("yyyy-MM-dd");
        var list = new JsonArray();
        for (int i = (page - 1) * PageSize; i < Math.Min(all.Count, page * PageSize); i++)
        {
            if (i == 0 || Day(all[i]) != Day(all[i - 1])) list.Add(new JsonObject { ["dtDay"] = Day(all[i]) });
            list.Add(new JsonObject { ["id"] = all[i].Id, ["context"] = all[i].Context, ["publishtime"] = all[i].Publishtime.ToString() });
        }
        return R.Ok(list);
    }

    /// <summary>article/GetArticleSearch {key, lastid}: rows whose title holds the key, by id down from lastid.</summary>
    static JsonNode GetArticleSearch(Call c)
    {
        var key = c["key"];
        int lastid = c.Int("lastid");
        if (key == "") return R.Fail("请输入关键词");
        var rows = c.Data.Articles.Where(a => a.Title.Contains(key, StringComparison.OrdinalIgnoreCase) && (lastid <= 0 || a.Id < lastid))
            .OrderByDescending(a => a.Id).Take(PageSize);
        var reply = R.Ok(Rows(rows));
        reply["lastid"] = lastid;
        return reply;
    }

    static JsonNode GetHotsearch(Call c) => R.Ok(new JsonArray(c.Data.HotKeys.Select(k => (JsonNode)k).ToArray()));

    /// <summary>article/GetArticleByID {aid}: the article; collectid is the caller's collection of it (0 none).</summary>
    static JsonNode GetArticleByID(Call c)
    {
        var a = Find(c);
        if (a == null) return R.Fail("文章不存在");
        var user = c.Caller();
        var collect = user == null ? null : c.Data.Collects.FirstOrDefault(x => x.Uid == user.Id && x.Linkid == a.Id && x.Type >= 1 && x.Type <= 3);
        return R.Ok(new JsonObject
        {
            ["id"] = a.Id, ["title"] = a.Title, ["source"] = a.Source, ["author"] = a.Author, ["content"] = a.Content, ["img"] = a.Img,
            ["scontent"] = Text(a).Length > 50 ? Text(a)[..50] : Text(a), ["share"] = "http://" + News + "/article?id=" + a.Id,
            ["retime"] = a.Retime, ["uptime"] = a.Uptime, ["readcount"] = a.Readcount, ["likecount"] = a.Likecount, ["collectid"] = collect?.Id ?? 0,
        });
    }

    /// <summary>http://news.example/article?id=N (the article's share address; a video plays here): its source, time and content.</summary>
    static Task Article(Call c)
    {
        NewsArticle a;
        lock (c.Store.Sync) a = c.Data.Articles.FirstOrDefault(x => x.Id == c.Int("id"));
        if (a == null) return R.Write(c.Http, R.Fail("文章不存在"), 404);
        static string E(string s) => System.Net.WebUtility.HtmlEncode(s);
        var content = a.Isimg switch
        {
            2 => string.Concat(JsonNode.Parse(a.Content).AsArray().Select(p => $"<p><img src=\"{E((string)p["url"])}\"/></p><p>{E((string)p["desc"])}</p>")),
            3 => $"<audio src=\"{E(a.Content)}\" controls></audio>",
            _ => a.Content,
        };
        var time = DateTimeOffset.FromUnixTimeSeconds(a.Retime).ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        return R.Html(c.Http, a.Title, $"<p>{E(a.Source)} {time}</p>{content}");
    }

    static JsonNode Count(Call c, Func<NewsArticle, JsonNode> change)
    {
        var a = Find(c);
        if (a == null) return R.Fail("文章不存在");
        c.Dirty = true;
        return R.Ok(change(a));
    }

    static JsonNode UpReadArticleCount(Call c) => Count(c, a => new JsonObject { ["randomread"] = ++a.Readcount });
    static JsonNode Praise(Call c) => Count(c, a => ++a.Likecount);
    static JsonNode DelPraise(Call c) => Count(c, a => a.Likecount = Math.Max(0, a.Likecount - 1));
    static JsonNode UpShareArticleCount(Call c) => Count(c, a => ++a.Sharecount);

    /// <summary>article/GetFiveArticle {tid}: five rows of the channel (0: of all), most read first.</summary>
    static JsonNode GetFiveArticle(Call c)
    {
        int tid = c.Int("tid");
        return R.Ok(Rows(c.Data.Articles.Where(a => tid == 0 || a.Tid == tid).OrderByDescending(a => a.Readcount).ThenByDescending(a => a.Id).Take(5)));
    }

    /// <summary>The article's text without markup ("" for photo sets, voice and video).</summary>
    static string Text(NewsArticle a) =>
        a.Isimg >= 2 || a.Content.Contains("//player.youku.com") ? "" :
        System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(a.Content, "</p>|<br\\s*/?>", "\n"), "<[^>]*>", "")).Trim();

    static JsonNode GetContentText(Call c)
    {
        var a = Find(c);
        return a == null ? R.Fail("文章不存在") : R.Ok(Text(a));
    }

    /// <summary>baidu/GetOauth: a text-to-speech token (30 days).</summary>
    static JsonNode GetOauth(Call c)
    {
        var token = Store.NewToken();
        c.Data.BaiduTokens[token] = Store.Now + 30 * 86400;
        c.Dirty = true;
        return R.Ok(new JsonObject { ["access_token"] = token, ["expires_in"] = 30 * 86400 });
    }

    /// <summary>Stand-in for tsn.baidu.com/text2audio {tex, tok, ...}: silent MP3, longer for longer text.</summary>
    static Task Text2Audio(Call c)
    {
        bool ok;
        lock (c.Store.Sync) ok = c.Data.BaiduTokens.TryGetValue(c["tok"], out var until) && until > Store.Now;
        if (!ok) return R.Write(c.Http, new JsonObject { ["err_no"] = 502, ["err_msg"] = "access token invalid" }, 401);
        if (c["tex"] == "") return R.Write(c.Http, new JsonObject { ["err_no"] = 501, ["err_msg"] = "tex empty" }, 400);
        return R.Send(c.Http, Mp3(10 + c["tex"].Length), "audio/mp3");
    }

    /// <summary>http://news.example/static/images/NAME (a drawn picture) and /static/voice/N.mp3 (the voice of article N).</summary>
    static Task Static(Call c)
    {
        var path = c.Http.Request.Path.Value ?? "";
        var name = Path.GetFileName(path);
        if (path.StartsWith("/static/images/")) return R.Send(c.Http, Images.Placeholder(name), "image/png");
        if (path.StartsWith("/static/voice/") && name.EndsWith(".mp3")) return R.Send(c.Http, Mp3(1150), "audio/mp3");   // 30 s
        return R.Write(c.Http, R.Fail("文件不存在"), 404);
    }

    /// <summary>Silent MPEG-1 Layer III, 32 kbit/s mono 44.1 kHz: frames of 104 bytes (26 ms each).</summary>
    public static byte[] Mp3(int frames)
    {
        var bytes = new byte[frames * 104];
        for (int i = 0; i < frames; i++)
        {
            bytes[i * 104] = 0xFF; bytes[i * 104 + 1] = 0xFB; bytes[i * 104 + 2] = 0x10; bytes[i * 104 + 3] = 0xC0;
        }
        return bytes;
    }
}
