using System.Linq;
using ellavio.Logic.Utility;
using ellavio.Pages.My;
using ellavio.Pages.RegLogin;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class MyTests : AppTest
    {
        public MyTests(AppFixture fx) : base(fx) { }

        // A registered user with circles, logged in through the Login page.
        void LoggedIn(string mobile, string password = "secret1")
        {
            Register(mobile, password, 1, 2);
            LogIn(mobile, password);
            Assert.True(Until(() => Nav.NavigationStack.Count == 1 && ChatCache.user.mobile == mobile), string.Join("\n", DeviceHook.History));
        }

        void LogIn(string mobile, string password)
        {
            var login = Open(new Login());
            Type(login, "mobile", mobile);
            Type(login, "password", password);
            Click(login, "loginbtn");
        }

        // 获取验证码 on a phone page: answer MyCode's image captcha; the SMS code goes to that number.
        void AskSmsCode(Page page, string mobile)
        {
            Click(page, "button_sms");
            Assert.True(Until(() => Top is MyCode));
            var myCode = Top;
            Assert.True(Until(() => Find<Image>(myCode, "codeimg").Source is StreamImageSource));
            Type(myCode, "tcode", Fx.Server.Captcha(mobile));
            Click(myCode, "确认");
        }

        [Fact]
        public void U5_ChangePassword_TheNewOneLogsIn()
        {
            LoggedIn("13900000501", "oldpass1");
            var page = Open(new MyModifyPwd());
            Type(page, "oldpass", "oldpass1");
            Type(page, "newpass", "newpass1");
            Type(page, "newpass1", "newpass1");
            Click(page, "next_button");
            Toasted("修改成功");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));

            LogIn("13900000501", "oldpass1");
            Toasted("密码错误");
            Tap(Top, "back");
            LogIn("13900000501", "newpass1");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
        }

        [Fact]
        public void U5_ChangePassword_WrongOldOrDifferingPasswords_AreRefused()
        {
            LoggedIn("13900000502", "oldpass2");
            var page = Open(new MyModifyPwd());
            Type(page, "oldpass", "oldpass2");
            Type(page, "newpass", "newpass2");
            Type(page, "newpass1", "newpass3");
            Click(page, "next_button");
            Toasted("两次输入的密码不一致");
            Type(page, "oldpass", "wrongold");
            Type(page, "newpass1", "newpass2");
            Click(page, "next_button");
            Toasted("旧密码错误");
            Assert.True(Find<Button>(page, "next_button").IsEnabled);
            Assert.Same(page, Top);
        }

        [Fact]
        public void U6_ChangePhone_InTwoSteps_TheNewNumberLogsIn()
        {
            LoggedIn("13900000601");
            Register("13900000603", "secret3");
            var step1 = Open(new MyModifyPhone());
            Assert.Equal("13900000601", Find<Entry>(step1, "mobile").Text);
            Tap(step1, "phone");
            Assert.Contains(DeviceHook.History, r => r.Kind == "dial" && r.Title == "4000000000");
            AskSmsCode(step1, "13900000601");
            Toasted("验证码获取成功");
            Assert.True(Until(() => Top == step1));
            Type(step1, "code", Fx.Server.SmsCode("13900000601"));
            Click(step1, "ok");
            Assert.True(Until(() => Top is MyModifyPhone2), string.Join("\n", DeviceHook.History));
            var step2 = Top;

            Type(step2, "mobile1", "13900000603");
            AskSmsCode(step2, "13900000603");
            Toasted("手机号已注册");
            Click(Top, "取消");
            Assert.True(Until(() => Top == step2));

            Type(step2, "mobile1", "13900000602");
            AskSmsCode(step2, "13900000602");
            Assert.True(Until(() => Top == step2));
            Type(step2, "code", Fx.Server.SmsCode("13900000602"));
            Click(step2, "ok");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            Assert.Equal("13900000602", ChatCache.user.mobile);
            Assert.Null(Fx.Server.Store.UserByMobile("13900000601"));

            LogIn("13900000602", "secret1");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
        }

        [Fact]
        public void U7_EditProfileTextsAndSex_StoredAndShown()
        {
            LoggedIn("13900000701");
            var info = Open(new MyModifyInfo());
            foreach (var (row, title, text) in new[] { ("name", "姓名", "王五"), ("cname", "公司简称", "秦岭钢贸"), ("caname", "公司全称", "西安秦岭钢铁贸易有限公司"), ("site", "办公地址", "西安市未央区钢材市场8号"), ("phone", "固定电话", "029-88886666") })
            {
                Tap(info, row);
                Assert.True(Until(() => Top is MyModifyText));
                Type(Top, "content", text);
                Tap(Top, "ok");
                Toasted(title + "修改成功");
                Assert.True(Until(() => Top == info));
                Assert.True(Until(() => Find<Label>(info, row + "Label").Text == text));
            }
            Tap(info, "sex");
            Assert.True(Until(() => Top is MySex));
            var sexList = Find<ListView>(Top, "listView");
            TapItem(sexList, sexList.Items.Cast<Model.Local.Sex>().Single(s => s.name == "女"));
            Toasted("性别修改成功");
            Assert.True(Until(() => Top == info && Find<Label>(info, "sexLabel").Text == "女"));

            var user = Fx.Server.Store.UserByMobile("13900000701");
            Assert.Equal(("王五", "秦岭钢贸", "西安秦岭钢铁贸易有限公司", "西安市未央区钢材市场8号", "029-88886666", 2),
                (user.Name, user.Companyshort, user.Company, user.Site, user.Phone, user.Sex));
            Assert.Equal("王五", ChatCache.user.name);
        }

        [Fact]
        public void U7_EditProfileText_EmptyAndTooLong_AreRefused()
        {
            LoggedIn("13900000702");
            var info = Open(new MyModifyInfo());
            foreach (var (row, text, message) in new[] { ("name", "", "请输入姓名"), ("cname", new string('钢', 17), "公司简称长度不能超过16个字"), ("site", new string('路', 41), "办公地址长度不能超过40个字") })
            {
                Tap(info, row);
                Assert.True(Until(() => Top is MyModifyText));
                Type(Top, "content", text);
                Tap(Top, "ok");
                Toasted(message);
                Tap(Top, "back");
                Assert.True(Until(() => Top == info));
            }
            var user = Fx.Server.Store.UserByMobile("13900000702");
            Assert.Equal(("张三", "示例钢贸", ""), (user.Name, user.Companyshort, user.Site));
        }
    }
}
