/*
 * Drives the sign-in, registration, profile-completion and password-reset pages end to end against
 * a fake server reached through Fx.Server. Each test first creates accounts with Register, then
 * opens a page, types into and taps its named controls, and checks the results. It checks three
 * kinds of outcome: the toast text the app shows, the page on top of the navigation stack, and the
 * state left in ChatCache.user and the server store. Page changes happen asynchronously, so the
 * tests wait for them with Until before reading the resulting state.
 */
using System.Collections.Generic;
using System.Linq;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using ellavio.Pages.My;
using ellavio.Pages.RegLogin;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    /// <summary>
    /// Each test registers its own mobile numbers, so accounts made by one test never clash with
    /// those made by another if the server store is shared.
    /// </summary>
    public class SignInTests : AppTest
    {
        public SignInTests(AppFixture fx) : base(fx) { }

        [Fact]
        public void LogIn_WithMobileAndPassword_ClosesLoginAsTheUser()
        {
            Register("13800000001", "secret1", 1, 2);
            LogIn("13800000001", "secret1");

            // Waiting for a stack of one means the Login page has been popped. On failure, the
            // joined DeviceHook.History is printed to show which steps the app actually took.
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            Assert.Equal("13800000001", ChatCache.user.mobile);
            Assert.Equal(new[] { 1, 2 }, ChatCache.user.circleuser);
            // A non-empty tokenid shows that the server issued a session to the client and not
            // just a match on the mobile number.
            Assert.False(string.IsNullOrEmpty(ChatCache.user.tokenid));
            Assert.Equal("13800000001", Logic.UserInfo.GetUser().mobile); // kept for the next start
            // the closed Login no longer listens: a later profile completion leaves navigation alone
            DeviceLoop.Run(() => Model.Massage.GM.PerfectInfo.Send());
            // The PerfectInfo signal must not push or pop anything, so the stack still holds
            // exactly one page.
            Assert.Single(Nav.NavigationStack);
        }

        [Fact]
        public void LogIn_InputChecksAndWrongPassword_ShowTheAppsMessages()
        {
            Register("13800000002", "secret2", 1);
            var login = Open(() => new Login());
            // The checks are hit in order, one toast per click: an empty mobile first, then a
            // malformed eleven-digit number, then a missing password, then a wrong password.
            Click(login, "loginbtn");
            Toasted("请输入手机号");
            Type(login, "mobile", "12345678901");
            Click(login, "loginbtn");
            Toasted("手机号格式不正确");
            Type(login, "mobile", "13800000002");
            Click(login, "loginbtn");
            Toasted("请输入密码");
            Type(login, "password", "wrong22");
            Click(login, "loginbtn");
            Toasted("密码错误");
            // After a wrong password the Login page stays on top and no user is cached.
            Assert.Same(login, Top);
            Assert.True(string.IsNullOrEmpty(ChatCache.user.mobile));
        }

        [Fact]
        public void Register_WithCaptchaSmsCodeAndInvite_OpensPerfectInfo()
        {
            Register("13800000003", "secret3", 1);
            var reg = Open(() => new Reg());
            AskSmsCode(reg, "13800000010");
            Toasted("验证码获取成功");
            Assert.True(Until(() => Top == reg));
            // The SMS button stays disabled after a successful request, which blocks repeated
            // sends.
            Assert.False(Find<Button>(reg, "button_sms").IsEnabled);

            // The code is read back from the fake server, so the test never needs to know how
            // codes are generated.
            Type(reg, "code", Fx.Server.SmsCode("13800000010"));
            Type(reg, "password", "secret10");
            // The invitation code is the inviter's server Id as text. The final assertion follows
            // InviterId back to that inviter's mobile.
            Type(reg, "invitationcode", Fx.Server.Store.UserByMobile("13800000003").Id.ToString());
            // Opening the agreement and coming back must leave the typed fields intact, because
            // next is clicked straight afterwards.
            Tap(reg, "protocol");
            Assert.True(Until(() => Top is MyAgreement));
            Tap(Top, "back");
            Click(reg, "next");
            Assert.True(Until(() => Top is PerfectInfo), string.Join("\n", DeviceHook.History));
            var user = Fx.Server.Store.UserByMobile("13800000010");
            Assert.Equal(user.Id, ChatCache.user.id);
            Assert.Equal("13800000003", Fx.Server.Store.UserById(user.InviterId).Mobile);
        }

        [Fact]
        public void CompleteProfile_AfterLogInWithoutCircles_UserIsLoggedIn()
        {
            Register("13800000006", "secret6");
            LogIn("13800000006", "secret6");
            Assert.True(Until(() => Top is PerfectInfo), string.Join("\n", DeviceHook.History));
            var info = (PerfectInfo)Top;
            // Saving with no name is refused before any other field is checked.
            Click(info, "ok");
            Toasted("请输入姓名");
            foreach (var (btn, text) in new[] { ("namebtn", "李四"), ("cnamebtn", "长安钢铁") })
            {
                Tap(info, btn);
                Assert.True(Until(() => Top is ModifyText));
                Type(Top, "content", text);
                Tap(Top, "ok");
                Assert.True(Until(() => Top == info));
            }
            Tap(info, "sexbtn");
            Assert.True(Until(() => Top is MySex));
            var sexList = Find<ListView>(Top, "listView");
            // The final server check expects this choice to be stored as Sex 2.
            TapItem(sexList, sexList.Items.Cast<Model.Local.Sex>().Single(s => s.name == "女"));
            Assert.True(Until(() => Top == info));
            Assert.Equal("女", Find<Label>(info, "sex").Text);

            Tap(info, "circlebtn");
            Assert.True(Until(() => Top is MyCoterie), string.Join("\n", DeviceHook.History));
            var coterie = Top;
            var groups = Find<ListView>(coterie, "GroupedView");
            // Picking waits for the grouped circles to load and for uccount to become positive.
            Assert.True(Until(() => groups.ItemsSource != null && ChatCache.user.uccount > 0));
            // This takes the first circle of the second group, so the source must hold at least
            // two groups.
            var picked = ((IEnumerable<ServerCircleList>)groups.ItemsSource).ElementAt(1)[0];
            TapItem(groups, picked);
            Click(coterie, "ok");
            Assert.True(Until(() => Top == info));
            Assert.Equal(picked.name, Find<Label>(info, "circlelable").Text);

            Click(info, "ok");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            var user = Fx.Server.Store.UserByMobile("13800000006");
            Assert.Equal(("李四", "长安钢铁", 2), (user.Name, user.Companyshort, user.Sex));
            Assert.Equal(new[] { picked.id }, ChatCache.user.circleuser);
            Assert.Equal("13800000006", ChatCache.user.mobile);
        }

        [Fact]
        public void Register_WrongCaptcha_TakenNumber_WrongSmsCode_AreRefused()
        {
            Register("13800000004", "secret4");
            var reg = Open(() => new Reg());
            Click(reg, "button_sms");
            Toasted("请输入手机号");
            Type(reg, "mobile", "1380000");
            Click(reg, "button_sms");
            Toasted("手机号格式不正确");

            // A wrong captcha ("0000") keeps the captcha page returned by AskSmsCode on top, so it
            // must be cancelled by hand.
            var myCode = AskSmsCode(reg, "13800000011", "0000");
            Toasted("图片验证码错误");
            Assert.Same(myCode, Top);
            Click(myCode, "取消");
            Assert.True(Until(() => Top == reg));

            AskSmsCode(reg, "13800000004");
            Toasted("手机号已注册");
            // The refused request leaves the captcha page open, and it is closed before the next
            // attempt.
            Click(Top, "取消");

            AskSmsCode(reg, "13800000011");
            Toasted("验证码获取成功");
            // The code typed is always different from the real one. If the server's code is
            // 999999, the test types 888888; otherwise it types 999999.
            Type(reg, "code", "999999" == Fx.Server.SmsCode("13800000011") ? "888888" : "999999");
            Type(reg, "password", "secret11");
            Click(reg, "next");
            Toasted("验证码错误");
            Assert.Same(reg, Top);
        }

        [Fact]
        public void ForgetPassword_ResetsIt_AndTheNewOneLogsIn()
        {
            Register("13800000005", "oldpass5", 3);
            var forget = Open(() => new ForgetPwd());
            AskSmsCode(forget, "13800000005");
            Assert.True(Until(() => Top == forget));
            Type(forget, "code", Fx.Server.SmsCode("13800000005"));
            Click(forget, "ok");
            Assert.True(Until(() => Top is MyPwdReset), string.Join("\n", DeviceHook.History));
            Type(Top, "pass", "newpass5");
            Type(Top, "pass1", "newpass5");
            Click(Top, "确定");
            Toasted("密码修改成功");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));

            // The old password must now fail, which shows the reset replaced it rather than adding
            // a second valid password.
            LogIn("13800000005", "oldpass5");
            Toasted("密码错误");
            DeviceLoop.Run(() => App.SendBackPressed());   // the phone's back: this Login stops listening
            LogIn("13800000005", "newpass5");
            Assert.True(Until(() => ChatCache.user.mobile == "13800000005" && Nav.NavigationStack.Count == 1));   // the Login has closed
        }
    }
}
