using System.Linq;
using ellavio.Logic.Utility;
using ellavio.Pages.RegLogin;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class SignInTests : AppTest
    {
        public SignInTests(AppFixture fx) : base(fx) { }

        [Fact]
        public void U1_LogIn_WithMobileAndPassword_ClosesLoginAsTheUser()
        {
            Register("13800000001", "secret1", 1, 2);
            var login = Open(new Login());
            Type(login, "mobile", "13800000001");
            Type(login, "password", "secret1");
            Click(login, "loginbtn");

            Assert.True(Until(() => Top != login), string.Join("\n", DeviceHook.History));
            Assert.Equal("13800000001", ChatCache.user.mobile);
            Assert.Equal(2, ChatCache.user.circleuser.Length);
            Assert.False(string.IsNullOrEmpty(ChatCache.user.tokenid));
        }
    }
}
