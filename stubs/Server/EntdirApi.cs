// Replacement for the app's servers (stubs/Server): the enterprise directory (钢企名录), provinces and cities.
using System.Text.Json.Nodes;

namespace EllavioServer;

// entdir/*: the enterprise directory (钢企名录): cards by city, search, each user's collection, the
// provinces and cities it is sorted by, and "我要出现这里" (a user's own card). index/ReverseAddress
// names the province and city nearest a position, from the same city table.

public sealed class Province
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public sealed class City
{
    public int Id { get; set; }
    public int Sid { get; set; }                   // province
    public string Name { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public sealed class Card
{
    public int Id { get; set; }
    public int Cid { get; set; }                   // city
    public string Cname { get; set; } = "";        // company
    public string Prod { get; set; } = "";         // 主营产品
    public string Steel { get; set; } = "";        // 钢厂
    public string Linkman { get; set; } = "";
    public string Mobile { get; set; } = "";       // "/"-separated numbers
    public int Uid { get; set; }                   // the user shown by 我要出现这里 (0: directory data)
}

public sealed class CardCollect
{
    public int Uid { get; set; }
    public int CardId { get; set; }
    public long Ctime { get; set; }
}

public sealed partial class StoreData
{
    public List<Province> Provinces { get; set; }
    public List<City> Cities { get; set; }
    public List<Card> Cards { get; set; }
    public List<CardCollect> CardCollects { get; set; }
}

public static class EntdirApi
{
    const int PageSize = 20;
    const int DefaultCity = 326;                   // 西安, the app's default

    public static void Register()
    {
        Router.Add(Router.Api, "entdir/GetCardList", GetCardList);
        Router.Add(Router.Api, "entdir/SearchCardList", SearchCardList);
        Router.Add(Router.Api, "entdir/GetCollCardList", GetCollCardList);
        Router.Add(Router.Api, "entdir/AddCard", AddCard);
        Router.Add(Router.Api, "entdir/DelCard", DelCard);
        Router.Add(Router.Api, "entdir/UPUserShow", UPUserShow);
        Router.Add(Router.Api, "entdir/GetCardProvince", GetCardProvince);
        Router.Add(Router.Api, "entdir/GetCardCity", GetCardCity);
        Router.Add(Router.Api, "index/ReverseAddress", ReverseAddress);
    }

    static City Nearest(Call c, double lat, double lon) =>
        c.Data.Cities.OrderBy(ci => CircleApi.Km(lat, lon, ci.Latitude, ci.Longitude)).FirstOrDefault();

    static bool Matches(Card card, string key) =>
        key == "" || new[] { card.Cname, card.Prod, card.Steel, card.Linkman }.Any(s => s.Contains(key, StringComparison.OrdinalIgnoreCase));

    /// <summary>One page (20) of cards as the app's Entdir {id, cname, pertain, prod, steel, linkman, mobile}.</summary>
    static JsonNode Page(Call c, IEnumerable<Card> cards)
    {
        var u = c.Caller();
        var mine = u == null ? new HashSet<int>() : c.Data.CardCollects.Where(x => x.Uid == u.Id).Select(x => x.CardId).ToHashSet();
        return R.Ok(new JsonArray(c.Page(cards, PageSize).Select(card => (JsonNode)new JsonObject
        {
            ["id"] = card.Id,
            ["cname"] = card.Cname,
            ["pertain"] = mine.Contains(card.Id) ? 1 : 0,
            ["prod"] = card.Prod,
            ["steel"] = card.Steel,
            ["linkman"] = card.Linkman,
            ["mobile"] = card.Mobile,
        }).ToArray()));
    }

    /// <summary>entdir/GetCardList {city | latitude+longitude, page}: the cards of the city (or of the city nearest the position).</summary>
    static JsonNode GetCardList(Call c)
    {
        int city = c.Int("city");
        if (city <= 0 && CircleApi.Coord(c, out var lat, out var lon)) city = Nearest(c, lat, lon)?.Id ?? 0;
        return Page(c, c.Data.Cards.Where(card => city <= 0 || card.Cid == city).OrderBy(card => card.Id));
    }

    /// <summary>entdir/SearchCardList {search, page}: cards whose company, products, mills or contact hold the key.</summary>
    static JsonNode SearchCardList(Call c)
    {
        if (c["search"] == "") return R.Fail("请输入关键词");
        return Page(c, c.Data.Cards.Where(card => Matches(card, c["search"])).OrderBy(card => card.Id));
    }

    /// <summary>entdir/GetCollCardList {page, [search]} (headers): the caller's collected cards, newest first.</summary>
    static JsonNode GetCollCardList(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        return Page(c, c.Data.CardCollects.Where(x => x.Uid == u.Id).OrderByDescending(x => x.Ctime).ThenByDescending(x => x.CardId)
            .Select(x => c.Data.Cards.FirstOrDefault(card => card.Id == x.CardId))
            .Where(card => card != null && Matches(card, c["search"])));
    }

    /// <summary>entdir/AddCard {id} (headers): collects the card.</summary>
    static JsonNode AddCard(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        int id = c.Int("id");
        if (c.Data.Cards.All(card => card.Id != id)) return R.Fail("名片不存在");
        if (c.Data.CardCollects.Any(x => x.Uid == u.Id && x.CardId == id)) return R.Fail("已收藏");
        c.Data.CardCollects.Add(new CardCollect { Uid = u.Id, CardId = id, Ctime = Store.Now });
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>entdir/DelCard {id} (headers): removes the card from the caller's collection.</summary>
    static JsonNode DelCard(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        int id = c.Int("id");
        if (c.Data.CardCollects.RemoveAll(x => x.Uid == u.Id && x.CardId == id) == 0) return R.Fail("未收藏该名片");
        c.Dirty = true;
        return R.Ok();
    }

    /// <summary>
    /// entdir/UPUserShow (headers). The directory shows a user only with 钢厂 and 品名 in the profile: while
    /// either is missing the reply is status 1 (the app then opens the profile to fill them in). With both,
    /// the user's card (company, 品名, 钢厂, name, mobile/phone, in the city of the first circle the directory
    /// knows) is put in the directory or brought up to date, and the reply says so.
    /// </summary>
    static JsonNode UPUserShow(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (u.Stname == "" || u.Sname == "") return R.Ok();
        var card = c.Data.Cards.FirstOrDefault(x => x.Uid == u.Id);
        if (card == null)
        {
            card = new Card { Id = c.Data.Cards.Count == 0 ? 1 : c.Data.Cards.Max(x => x.Id) + 1, Uid = u.Id };
            c.Data.Cards.Add(card);
        }
        var city = c.Store.CirclesOf(u).Select(ci => c.Data.Cities.FirstOrDefault(x => x.Name == ci.City)).FirstOrDefault(x => x != null);
        card.Cid = city?.Id ?? DefaultCity;
        card.Cname = u.Company != "" ? u.Company : u.Companyshort;
        card.Prod = u.Sname;
        card.Steel = u.Stname;
        card.Linkman = u.Name;
        card.Mobile = u.Phone != "" ? u.Mobile + "/" + u.Phone : u.Mobile;
        c.Dirty = true;
        return R.Fail("您的名片已在钢企名录中展示");
    }

    static JsonArray Places(IEnumerable<(int id, string name)> places) =>
        new(places.Select(p => (JsonNode)new JsonObject { ["id"] = p.id, ["name"] = p.name }).ToArray());

    /// <summary>entdir/GetCardProvince: every province {id, name}.</summary>
    static JsonNode GetCardProvince(Call c) => R.Ok(Places(c.Data.Provinces.OrderBy(p => p.Id).Select(p => (p.Id, p.Name))));

    /// <summary>entdir/GetCardCity {id}: the cities {id, name} of the province.</summary>
    static JsonNode GetCardCity(Call c) =>
        R.Ok(Places(c.Data.Cities.Where(ci => ci.Sid == c.Int("id")).OrderBy(ci => ci.Id).Select(ci => (ci.Id, ci.Name))));

    /// <summary>index/ReverseAddress {latitude, longitude}: {Province, City} of the nearest city.</summary>
    static JsonNode ReverseAddress(Call c)
    {
        var city = CircleApi.Coord(c, out var lat, out var lon) ? Nearest(c, lat, lon) : null;
        if (city == null) return R.Fail("无法获取位置");
        return R.Ok(new JsonObject
        {
            ["Province"] = c.Data.Provinces.FirstOrDefault(p => p.Id == city.Sid)?.Name ?? "",
            ["City"] = city.Name,
        });
    }
}
