// Replacement for the app's servers (stubs/Server): circles (圈子): all, nearby, the user's switch.
using System.Globalization;
using System.Text.Json.Nodes;

namespace EllavioServer;

// circle/*: the steel-trade circles (圈子) users follow.
public static class CircleApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "circle/GetAllCircle", GetAllCircle);
        Router.Add(Router.Api, "circle/GetCircleList", GetCircleList);
        Router.Add(Router.Api, "circle/SwitchCircle", SwitchCircle);
    }

    /// <summary>Circles by followers here plus the seed's member count, most first.</summary>
    public static List<Circle> Hot(Call c) =>
        c.Data.Circles
            .OrderByDescending(ci => ci.Members + c.Store.Followers(ci.Id))
            .ThenBy(ci => ci.Id)
            .Take(c.Data.Settings.HotCount)
            .ToList();

    /// <summary>Circles within NearbyKm of the point, nearest first.</summary>
    public static List<Circle> Nearby(Call c, double lat, double lon) =>
        c.Data.Circles
            .Select(ci => (ci, km: Km(lat, lon, ci.Latitude, ci.Longitude)))
            .Where(x => x.km <= c.Data.Settings.NearbyKm)
            .OrderBy(x => x.km).ThenBy(x => x.ci.Id)
            .Take(c.Data.Settings.NearbyCount)
            .Select(x => x.ci)
            .ToList();

    /// <summary>Great-circle distance in km.</summary>
    public static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        double rad = Math.PI / 180;
        double dlat = (lat2 - lat1) * rad, dlon = (lon2 - lon1) * rad;
        double a = Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
                   Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
        return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    /// <summary>The request's latitude and longitude ("," or "." as decimal point), when both are valid.</summary>
    public static bool Coord(Call c, out double lat, out double lon)
    {
        static bool Parse(string s, out double v) => double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        lon = 0;
        return Parse(c["latitude"], out lat) && Parse(c["longitude"], out lon) && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180;
    }

    /// <summary>
    /// circle/GetAllCircle {latitude, longitude} (headers optional): data [followed, hot, nearby],
    /// three arrays of circles. Without a logged-in caller "followed" is empty; without a valid
    /// position "nearby" is.
    /// </summary>
    static JsonNode GetAllCircle(Call c)
    {
        var u = c.Caller();
        var followed = u == null ? new List<Circle>() : c.Store.CirclesOf(u);
        var nearby = Coord(c, out var lat, out var lon) ? Nearby(c, lat, lon) : new List<Circle>();
        return R.Ok(new JsonArray(UserApi.CirclesJson(followed), UserApi.CirclesJson(Hot(c)), UserApi.CirclesJson(nearby)));
    }

    /// <summary>circle/GetCircleList: every circle {id, name, pinyin, zimu, img, city}, by id.</summary>
    static JsonNode GetCircleList(Call c) => R.Ok(UserApi.CirclesJson(c.Data.Circles.OrderBy(ci => ci.Id)));

    /// <summary>circle/SwitchCircle {cid: "1,2"} (headers): the circles the caller follows now. data [circles].</summary>
    static JsonNode SwitchCircle(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var (ids, err) = UserApi.ParseCircles(c, u, c["cid"]);
        if (err != null) return R.Fail(err);
        u.Cids = ids;
        u.CidsTime = Store.Now;
        c.Dirty = true;
        return R.Ok(UserApi.CirclesJson(c.Store.CirclesOf(u)));
    }
}
