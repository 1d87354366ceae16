// Replacement for the app's servers (stubs/Server): stand-ins for the SMS gateway and the image captcha.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace EllavioServer;

// verification/*: the image captcha and the SMS gateway stand-ins. The server makes each code,
// keeps it in the store and prints "captcha <mobile>: <code>" / "SMS <mobile>: <code>".
public static class VerificationApi
{
    public static void Register()
    {
        Router.AddRaw(Router.Api, "verification/GetImgCode", GetImgCode);
        Router.Add(Router.Api, "verification/GetCode", GetCode);
        Router.Add(Router.Api, "verification/CheckMobileCode", CheckMobileCode);
    }

    static readonly Regex MobileRx = new(@"^1[3-9]\d{9}$");

    /// <summary>null when the number is well formed, else the app's message.</summary>
    public static string CheckMobile(string mobile)
    {
        if (string.IsNullOrEmpty(mobile)) return "请输入手机号";
        if (!MobileRx.IsMatch(mobile)) return "手机号格式不正确";
        return null;
    }

    /// <summary>GET verification/GetImgCode/?mobile= : a PNG with a new 4-digit code for that number.</summary>
    static async Task GetImgCode(Call c)
    {
        var mobile = c["mobile"];
        var err = CheckMobile(mobile);
        if (err != null)
        {
            await R.Write(c.Http, R.Fail(err), 400);
            return;
        }
        var code = Store.NewCode(4);
        lock (c.Store.Sync)
        {
            c.Data.Captchas[mobile] = new Code { Value = code, Expires = Store.Now + c.Data.Settings.CaptchaMinutes * 60 };
            c.Store.Save();
        }
        c.Store.Print($"captcha {mobile}: {code}");
        c.Http.Response.Headers.CacheControl = "no-store";
        await R.Send(c.Http, Images.Captcha(code), "image/png");
    }

    /// <summary>
    /// verification/GetCode {mobile, imgcode, [include=1]}: checks the captcha, then the number
    /// (include=1: it must be registered; otherwise it must not be), then "sends" a 6-digit SMS code.
    /// </summary>
    static JsonNode GetCode(Call c)
    {
        var mobile = c["mobile"];
        var err = CheckMobile(mobile);
        if (err != null) return R.Fail(err);
        var imgcode = c["imgcode"];
        if (imgcode == "") return R.Fail("请输入图片上的验证码");
        c.Dirty = true;
        err = c.Store.UseCode(c.Data.Captchas, mobile, imgcode,
            "请先获取图片验证码", "图片验证码已过期，请重新获取", "图片验证码错误");
        if (err != null) return R.Fail(err);

        bool registered = c.Store.UserByMobile(mobile) != null;
        if (c["include"] == "1" && !registered) return R.Fail("该手机号未注册");
        if (c["include"] != "1" && registered) return R.Fail("手机号已注册");

        var code = Store.NewCode(6);
        c.Data.SmsCodes[mobile] = new Code { Value = code, Expires = Store.Now + c.Data.Settings.SmsMinutes * 60 };
        c.Store.Print($"SMS {mobile}: {code}");
        return R.Ok("验证码已发送");
    }

    /// <summary>
    /// verification/CheckMobileCode {mobile, code}: checks (and uses up) the SMS code. The number then
    /// counts as verified for a while: user/UpdatePass (which carries no code) needs that.
    /// </summary>
    static JsonNode CheckMobileCode(Call c)
    {
        var mobile = c["mobile"];
        var err = CheckMobile(mobile);
        if (err != null) return R.Fail(err);
        if (c["code"] == "") return R.Fail("请输入验证码");
        c.Dirty = true;
        err = UseSms(c, mobile, c["code"]);
        if (err != null) return R.Fail(err);
        c.Data.Verified[mobile] = Store.Now + c.Data.Settings.VerifiedMinutes * 60;
        return R.Ok("验证成功");
    }

    /// <summary>Checks and uses up the SMS code of the number: null when right, else the message.</summary>
    public static string UseSms(Call c, string mobile, string code) =>
        c.Store.UseCode(c.Data.SmsCodes, mobile, code, "请先获取验证码", "验证码已过期，请重新获取", "验证码错误");
}
