/*
 * Checks the app's start state and navigation. The app opens on the login page in production mode,
 * and each login button reaches its page and comes back. After login, each route in the list
 * resolves to the page named by its last path segment.
 */
using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class StartupTests : AppTest
    {
        [Fact]
        public void AppOpensOnTheLoginPage()
        {
            Assert.Equal("//LoginPage", Route);
            Assert.IsType<LoginViewModel>(Host.Phone.ViewModel);
            Assert.Contains("PageTitle = Login Production", Run("show"));
        }

        [Fact]
        public void LoginPageButtonsAndEveryRouteOfTheCodeReachTheirPages()
        {
            foreach (var (handler, page) in new[] { ("cmdRegister_Clicked", "RegisterPage"), ("cmdResetPassword_Clicked", "PasswordRecoveryPage"), ("cmdCheckConnection_Clicked", "DiagnosticPage") })
            {
                Run($"tap {handler}");
                Assert.Equal($"//LoginPage/{page}", Route);
                Run("back");
            }

            Login();
            var client = "00000000-0000-0000-0000-0000000003e9";
            foreach (var route in new[] { "///MainPage", "///DeviceConfigurationPage", "///ScheduleListPage", "///VisitHistoryPage?PageType=10",
                "///LoginPage", "SettingsDeviceConfigurationPage?ismodal=true", $"ClientDetailPage?id={client}" })
            {
                Assert.StartsWith("ok", Run($"go {route}"));
                // The route is trimmed of leading slashes and its query, so
                // "///VisitHistoryPage?PageType=10" becomes "VisitHistoryPage", which must end
                // with the current page's type name.
                Assert.EndsWith(Shell.CurrentPage.GetType().Name, route.TrimStart('/').Split('?')[0]);
            }
        }
    }
}
