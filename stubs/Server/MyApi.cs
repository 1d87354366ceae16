// Replacement for the app's servers (stubs/Server): the user's own section (我的).
using System.Text.Json.Nodes;

namespace EllavioServer;

// The user's own section (我的): account state, password, mobile, profile fields, avatar, invite count, feedback, the FAQ page.
public sealed class Faq
{
    public string Q { get; set; } = "";
    public string A { get; set; } = "";
}

public sealed partial class StoreData
{
    public List<Faq> Faqs { get; set; }
}

public static class MyApi
{
    public static void Register()
    {
        Router.Add(Router.Api, "user/CheckUserState", CheckUserState);
        Router.Add(Router.Api, "user/UpdatePassword", UpdatePassword);
        Router.Add(Router.Api, "user/UpdateMobile", UpdateMobile);
        Router.Add(Router.Api, "user/UpdateUsers", UpdateUsers);
        Router.Add(Router.Api, "texture/GetOfferSteel", c => R.Ok(ToolApi.Steels(c.Data.Steels)));
        Router.Add(Router.Api, "user/GetInviteCount", GetInviteCount);
        Router.Add(Router.Api, "feedback/AddFeedBack", AddFeedBack);
        Router.AddRaw("faq.example", "problem", Problem);
    }

    /// <summary>http://faq.example/problem (常见问题, MyProblem's page): the store's questions and answers.</summary>
    static Task Problem(Call c)
    {
        string body;
        lock (c.Store.Sync) body = string.Concat(c.Data.Faqs.Select(f => $"<h3>{System.Net.WebUtility.HtmlEncode(f.Q)}</h3><p>{System.Net.WebUtility.HtmlEncode(f.A)}</p>"));
        return R.Html(c.Http, "常见问题", body);
    }

    /// <summary>user/CheckUserState (headers): ok while the caller's session and account are valid.</summary>
    static JsonNode CheckUserState(Call c)
    {
        if (c.Caller() != null) return R.Ok("正常");
        var u = int.TryParse(c.Header("uid"), out var uid) ? c.Store.UserById(uid) : null;
        return R.Fail(u != null && u.Tokenid == c.Header("tokenid") && u.State != 1 ? "账号已被禁用" : R.NotLoggedIn);
    }

    /// <summary>user/UpdatePassword {mobile, oldpassword, password} (headers): the caller's new password.</summary>
    static JsonNode UpdatePassword(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["mobile"] != u.Mobile) return R.Fail("手机号与登录用户不符");
        if (c["oldpassword"] == "") return R.Fail("请输入旧密码");
        if (!Store.CheckPassword(u.Password, c["oldpassword"])) return R.Fail("旧密码错误");
        var err = UserApi.CheckPassword(c["password"]);
        if (err != null) return R.Fail(err);
        u.Password = Store.HashPassword(c["password"]);
        c.Dirty = true;
        return R.Ok("修改成功");
    }

    /// <summary>
    /// user/UpdateMobile {mobile, code, newmobile} (headers): the caller's old number must have passed
    /// verification/CheckMobileCode; code is the SMS code sent to the new number, which must be free.
    /// </summary>
    static JsonNode UpdateMobile(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        if (c["mobile"] != u.Mobile) return R.Fail("手机号与登录用户不符");
        var newmobile = c["newmobile"];
        var err = VerificationApi.CheckMobile(newmobile);
        if (err != null) return R.Fail(err);
        if (c.Store.UserByMobile(newmobile) != null) return R.Fail("手机号已注册");
        if (!c.Data.Verified.TryGetValue(u.Mobile, out var until) || until <= Store.Now) return R.Fail("请先验证原手机号");
        if (c["code"] == "") return R.Fail("请输入验证码");
        c.Dirty = true;
        err = VerificationApi.UseSms(c, newmobile, c["code"]);
        if (err != null) return R.Fail(err);
        c.Data.Verified.Remove(u.Mobile);
        u.Mobile = newmobile;
        return R.Ok("修改成功");
    }

    // the text fields of user/UpdateUsers: (title, longest, required, setter)
    static readonly Dictionary<string, (string, int, bool, Action<User, string>)> Texts = new()
    {
        ["name"] = ("姓名", 20, true, (u, v) => u.Name = v),
        ["companyshort"] = ("公司简称", 20, true, (u, v) => u.Companyshort = v),
        ["company"] = ("公司全称", 20, false, (u, v) => u.Company = v),
        ["site"] = ("办公地址", 40, false, (u, v) => u.Site = v),
        ["phone"] = ("固定电话", 20, false, (u, v) => u.Phone = v),
    };

    /// <summary>user/UpdateUsers {one of name, companyshort, company, site, phone, sex, stids, sids} (headers): one field.</summary>
    static JsonNode UpdateUsers(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        foreach (var (key, (title, longest, required, set)) in Texts)
        {
            if (!c.Has(key)) continue;
            var v = c[key];
            if (required && v == "") return R.Fail("请输入" + title);
            if (v.Length > longest) return R.Fail(title + "长度不能超过" + longest + "个字");
            set(u, v);
            c.Dirty = true;
            return R.Ok("修改成功");
        }
        if (c.Has("sex"))
        {
            if (!int.TryParse(c["sex"], out var sex) || (sex != 1 && sex != 2)) return R.Fail("性别不正确");
            if (u.Img == UserApi.DefaultImg(u.Sex)) u.Img = UserApi.DefaultImg(sex);
            u.Sex = sex;
            c.Dirty = true;
            return R.Ok("修改成功");
        }
        if (c.Has("stids") || c.Has("sids"))
        {
            // 钢厂 from the steel mills, 品名 from the trades; the names are kept in the order chosen
            var steel = c.Has("stids");
            var names = new List<string>();
            foreach (var id in c[steel ? "stids" : "sids"].Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var name = steel ? c.Data.Steels.FirstOrDefault(s => s.Id.ToString() == id.Trim())?.Name
                                 : c.Data.Trades.FirstOrDefault(t => t.Id.ToString() == id.Trim())?.Name;
                if (name == null) return R.Fail((steel ? "钢厂" : "品名") + "不存在");
                names.Add(name);
            }
            if (names.Count == 0) return R.Fail("请选择" + (steel ? "钢厂" : "品名"));
            if (steel) (u.Stids, u.Stname) = (c["stids"], string.Join("、", names));
            else (u.Sids, u.Sname) = (c["sids"], string.Join("、", names));
            c.Dirty = true;
            return R.Ok("修改成功");
        }
        return R.Fail("没有要修改的信息");
    }

    /// <summary>An upload named " ywg_user" (MyModifyInfo) is the caller's new avatar: img = "small,big".</summary>
    public static void Avatar(Call c, User u, string data)
    {
        if (c.Header("ziname").Trim() != "ywg_user") return;
        lock (c.Store.Sync)
        {
            u.Img = data;
            c.Store.Save();
        }
    }

    /// <summary>user/GetInviteCount (headers): how many users registered with the caller's invite code.</summary>
    static JsonNode GetInviteCount(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        return R.Ok(c.Data.Users.Count(x => x.InviterId == u.Id));
    }

    /// <summary>feedback/AddFeedBack {uid, name, content, mobile, img: "small,big|small,big"} (headers).</summary>
    static JsonNode AddFeedBack(Call c)
    {
        var u = c.Caller();
        if (u == null) return R.Fail(R.NotLoggedIn);
        var content = c["content"];
        if (content == "") return R.Fail("请输入反馈内容");
        if (content.Length > 140) return R.Fail("反馈文字不能超140字");
        var imgs = c["img"].Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (imgs.Count > 9) return R.Fail("最多上传9张图片");
        c.Data.Feedbacks.Add(new Feedback
        {
            Id = c.Data.Feedbacks.Count + 1,
            Uid = u.Id,
            Name = c["name"],
            Mobile = c["mobile"],
            Content = content,
            Imgs = imgs,
            Ctime = Store.Now,
        });
        c.Dirty = true;
        return R.Ok("反馈成功");
    }
}

public sealed class Feedback
{
    public int Id { get; set; }
    public int Uid { get; set; }
    public string Name { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Content { get; set; } = "";
    public List<string> Imgs { get; set; } = new();   // "small,big"
    public long Ctime { get; set; }
}

public sealed partial class StoreData
{
    public List<Feedback> Feedbacks { get; set; }
}
