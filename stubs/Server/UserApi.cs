// Replacement for the app's servers (stubs/Server): sign-in: log-in, register, password reset, the profile's circles.
using System.Text.Json.Nodes;

namespace EllavioServer;

// Users: registration, login/logout, profile completion, password reset, push tags.
// Calls after login carry the headers tokenid + uid (ApiClient); Call.Caller() checks them.
public static class UserApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "user/AddUsersNew", AddUsersNew);
        Router.Add(Router.Api, "index/LoginInfo", LoginInfo);
        Router.Add(Router.Api, "index/RefreshUser", RefreshUser);
        Router.Add(Router.Api, "index/LoginOut", LoginOut);
        Router.Add(Router.Api, "index/GetUserTag", GetUserTag);
        Router.Add(Router.Api, "user/UpdateUsersCircle", UpdateUsersCircle);
        Router.Add(Router.Api, "user/UpdatePass", UpdatePass);
    }

    /// <summary>The user as the app's ServerUser reads it (every string non-null).</summary>
    public static JsonObject UserJson(Store s, User u)
    {
        var circles = s.CirclesOf(u);
        return new JsonObject
        {
            ["id"] = u.Id,
            ["tokenid"] = u.Tokenid,
            ["mobile"] = u.Mobile,
            ["name"] = u.Name,
            ["sex"] = u.Sex,
            ["img"] = u.Img,
            ["companyshort"] = u.Companyshort,
            ["company"] = u.Company,
            ["site"] = u.Site,
            ["phone"] = u.Phone,
            ["stids"] = u.Stids,
            ["stname"] = u.Stname,
            ["sids"] = u.Sids,
            ["sname"] = u.Sname,
            ["circle"] = string.Join("、", circles.Select(c => c.Name)),
            ["circleuser"] = new JsonArray(circles.Select(c => (JsonNode)c.Id).ToArray()),
            ["uccount"] = s.Data.Settings.Uccount,
            ["state"] = u.State,
        };
    }

    /// <summary>Circles as {id, name, pinyin, zimu, img, city}.</summary>
    public static JsonArray CirclesJson(IEnumerable<Circle> circles) =>
        new(circles.Select(c => (JsonNode)new JsonObject
        {
            ["id"] = c.Id,
            ["name"] = c.Name,
            ["pinyin"] = c.Pinyin,
            ["zimu"] = c.Zimu,
            ["img"] = c.Img,
            ["city"] = c.City,
        }).ToArray());

    public static string DefaultImg(int sex) => Images.Url(sex == 2 ? "default_woman.png" : "default_man.png");

    /// <summary>null when the password is acceptable, else the app's message.</summary>
    public static string CheckPassword(string password)
    {
        if (password == "") return "请输入密码";
        if (password.Length < 6) return "密码长度不能小于6位";
        if (password.Length > 16) return "密码长度不能超过16位";
        return null;
    }

    /// <summary>
    /// user/AddUsersNew {mobile, code, password, devid, pushid, [invite]}: checks the SMS code, stores the
    /// user (password hashed) logged in. data {id, token}.
    /// </summary>
    static JsonNode AddUsersNew(Call c)
    {
        var mobile = c["mobile"];
        var err = VerificationApi.CheckMobile(mobile);
        if (err != null) return R.Fail(err);
        if (c["code"] == "") return R.Fail("请输入验证码");
        var password = c["password"];
        err = CheckPassword(password);
        if (err != null) return R.Fail(err);
        if (c.Store.UserByMobile(mobile) != null) return R.Fail("手机号已注册");
        c.Dirty = true;
        err = VerificationApi.UseSms(c, mobile, c["code"]);
        if (err != null) return R.Fail(err);

        var invite = c["invite"];
        User inviter = null;
        if (invite != "")
            inviter = int.TryParse(invite, out var iid) ? c.Store.UserById(iid) : c.Store.UserByMobile(invite);
        var u = new User
        {
            Id = c.Store.NextUserId(),
            Mobile = mobile,
            Password = Store.HashPassword(password),
            Tokenid = Store.NewToken(),
            Sex = 1,
            Img = DefaultImg(1),
            InviterId = inviter?.Id ?? 0,
            Ctime = Store.Now,
        };
        c.Data.Users.Add(u);
        return R.Ok(new JsonObject { ["id"] = u.Id, ["token"] = u.Tokenid });
    }

    /// <summary>
    /// index/LoginInfo {mobile, password, devid, pushid}: a new token (any older one is signed out).
    /// data {user, circles [{id,name,...}], chatlist (the circles' group chats), nicklist}.
    /// </summary>
    static JsonNode LoginInfo(Call c)
    {
        var mobile = c["mobile"];
        var err = VerificationApi.CheckMobile(mobile);
        if (err != null) return R.Fail(err);
        var password = c["password"];
        if (password == "") return R.Fail("请输入密码");
        var u = c.Store.UserByMobile(mobile);
        if (u == null) return R.Fail("用户不存在");
        if (!Store.CheckPassword(u.Password, password)) return R.Fail("密码错误");
        if (u.State != 1) return R.Fail("账号已被禁用");

        var old = u.Tokenid;
        u.Tokenid = Store.NewToken();
        c.Dirty = true;
        if (old != "") c.Host.Chat.SignedOut(u.Id, u.Tokenid);
        return R.Ok(UserAndCircles(c, u, withChats: true));
    }

    static JsonObject UserAndCircles(Call c, User u, bool withChats = false)
    {
        var circles = c.Store.CirclesOf(u);
        var o = new JsonObject
        {
            ["user"] = UserJson(c.Store, u),
            ["circles"] = CirclesJson(circles),
        };
        if (withChats)
        {
            o["chatlist"] = new JsonArray(circles.Select(ci => (JsonNode)new JsonObject
            {
                ["id"] = ci.Id,
                ["name"] = ci.Name,
                ["img"] = ci.Img,
                ["type"] = ChatApi.GroupMessage,
            }).ToArray());
            o["nicklist"] = new JsonArray(c.Data.Nicknames.Where(n => n.Uid == u.Id).Select(n => (JsonNode)new JsonObject
            {
                ["targetuid"] = n.TargetUid,
                ["nickname"] = n.NickName,
            }).ToArray());
        }
        return o;
    }

    /// <summary>index/RefreshUser (headers): data {user, circles}.</summary>
    static JsonNode RefreshUser(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        return R.Ok(UserAndCircles(c, u));
    }

    /// <summary>index/LoginOut {mobile, pushid} (headers): ends the session of the caller.</summary>
    static JsonNode LoginOut(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["mobile"] != "" && c["mobile"] != u.Mobile) return R.Fail("手机号与登录用户不符");
        u.Tokenid = "";
        c.Dirty = true;
        c.Host.Chat.SignedOut(u.Id, null);
        return R.Ok("退出成功");
    }

    /// <summary>index/GetUserTag (headers): the push tags of the caller's circles, data [{name}].</summary>
    static JsonNode GetUserTag(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var tags = new List<string>();
        foreach (var ci in c.Store.CirclesOf(u))
            foreach (var t in ci.Tags.Append(ci.City))
                if (!string.IsNullOrEmpty(t) && !tags.Contains(t)) tags.Add(t);
        return R.Ok(new JsonArray(tags.Select(t => (JsonNode)new JsonObject { ["name"] = t }).ToArray()));
    }

    /// <summary>Parses "1,2,3" into known circle ids: (ids, null) or (null, error).</summary>
    public static (List<int>, string) ParseCircles(Call c, User u, string list)
    {
        var ids = new List<int>();
        foreach (var part in list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!int.TryParse(part, out var id) || c.Store.CircleById(id) == null) return (null, "圈子不存在");
            if (!ids.Contains(id)) ids.Add(id);
        }
        if (ids.Count == 0) return (null, "请选择圈子");
        int max = c.Data.Settings.Uccount;
        if (ids.Count > max) return (null, "只能关注" + max + "个圈子");
        return (ids, null);
    }

    /// <summary>
    /// user/UpdateUsersCircle {name, sex, companyshort, cidlist, pushid} (headers): completes the
    /// profile. data {user, circles}.
    /// </summary>
    static JsonNode UpdateUsersCircle(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var name = c["name"];
        var cshort = c["companyshort"];
        if (name == "") return R.Fail("请输入姓名");
        if (name.Length > 20) return R.Fail("姓名长度不能超过20个字");
        if (cshort == "") return R.Fail("请输入公司简称");
        if (cshort.Length > 20) return R.Fail("公司简称长度不能超过20个字");
        int sex = u.Sex;
        if (c["sex"] != "" && (!int.TryParse(c["sex"], out sex) || (sex != 1 && sex != 2))) return R.Fail("性别不正确");
        var (ids, err) = ParseCircles(c, u, c["cidlist"]);
        if (err != null) return R.Fail(err);

        u.Name = name;
        u.Companyshort = cshort;
        if (u.Img == "" || u.Img == DefaultImg(1) || u.Img == DefaultImg(2)) u.Img = DefaultImg(sex);
        u.Sex = sex;
        u.Cids = ids;
        u.CidsTime = Store.Now;
        c.Dirty = true;
        return R.Ok(UserAndCircles(c, u));
    }

    /// <summary>
    /// user/UpdatePass {mobile, password}: the new password of a number that has just passed
    /// verification/CheckMobileCode. Signs the user out everywhere.
    /// </summary>
    static JsonNode UpdatePass(Call c)
    {
        var mobile = c["mobile"];
        var err = VerificationApi.CheckMobile(mobile);
        if (err != null) return R.Fail(err);
        var password = c["password"];
        err = CheckPassword(password);
        if (err != null) return R.Fail(err);
        var u = c.Store.UserByMobile(mobile);
        if (u == null) return R.Fail("用户不存在");
        if (!c.Data.Verified.TryGetValue(mobile, out var until) || until <= Store.Now)
            return R.Fail("请先验证手机验证码");
        c.Data.Verified.Remove(mobile);
        u.Password = Store.HashPassword(password);
        u.Tokenid = "";
        c.Dirty = true;
        c.Host.Chat.SignedOut(u.Id, null);
        return R.Ok("密码修改成功");
    }
}
