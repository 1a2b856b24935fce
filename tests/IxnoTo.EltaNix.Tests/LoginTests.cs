/*
 * Covers signing in and out: the online login that stores the user, enterprise and device data
 * locally, and the password eye toggle. It also covers rejected credentials, offline login against
 * the stored password, the thirty-day limit since the last online login, and logout when the
 * session expires. A first login on an unassigned device goes to device configuration. Once the
 * device is assigned to a care giver, the login goes to the home page.
 */
using IxnoTo.EltaNix.Common.Security;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class LoginTests : AppTest
    {
        private const string InvalidMessage = "The user name or password is not valid.  Please try again.";

        [Fact]
        public void LoginStoresTheUserAndGoesToDeviceConfigurationThenHome()
        {
            Login();

            Assert.Equal("//DeviceConfigurationPage", Route);
            var user = UserFactory.GetForDomainAndUser(Database, Domain, UserName);
            Assert.Equal(501, user.WorkerUID);
            // The password is kept on the device, and the offline tests below log in against it.
            Assert.True(user.IsPassword(Password));
            Assert.False(string.IsNullOrEmpty(CurrentUserFactory.GetCurrentUser(Database).Token));
            Assert.Equal("Ascend Home Care", EnterpriseFactory.GetEnterprise(Database, 100).Description);
            Assert.Equal(500, MobileSupportFactory.GetForEnterprise(Database, 100).GPSMaxRange);

            var device = DeviceInformationFactory.GetDeviceInformation(Database);
            device.AssignmentType = DeviceInformation.AssignmentTypes.CareGiver;
            Database.Connection.Update(device);
            Run("tap ExecuteLogout");
            Assert.Equal("//LoginPage", Route);
            Login();
            Assert.Equal("//MainPage", Route);
        }

        [Fact]
        public void TheEyeButtonShowsAndHidesThePassword()
        {
            Assert.Contains("password entry txtPassword: IsPassword = True", Run("show"));
            Run("tap ic_eye_hide");
            Assert.Contains("password entry txtPassword: IsPassword = False", Run("show"));
            Run("tap ic_eye");
            Assert.Contains("password entry txtPassword: IsPassword = True", Run("show"));
        }

        [Fact]
        public void WrongPasswordUnknownUserAndEmptyUserNameStayOnTheLoginPage()
        {
            Login(password: "wrong");
            Login(userName: "nobody");
            // The doubled quotes stand for an empty user name on the command line.
            Login(userName: "\"\"");

            Assert.Equal("//LoginPage", Route);
            // Each of the three attempts shows the invalid message once, the password field is
            // cleared and no user row is stored.
            Assert.Equal(3, Phone.Lines.Count(l => l.Contains(InvalidMessage)));
            Assert.Equal("", ViewModel<LoginViewModel>().Credentials.Password);
            Assert.Null(UserFactory.GetForDomainAndUser(Database, Domain, UserName));
        }

        [Fact]
        public void OfflineLoginWorksWithTheLastOnlinePasswordOnly()
        {
            Login();
            Run("tap ExecuteLogout");
            // With the server stopped, only the credentials saved by the earlier online login are
            // available.
            StopServer();

            Login(password: "wrong");
            Assert.Equal("//LoginPage", Route);
            Assert.Contains(Phone.Lines, l => l.Contains(InvalidMessage));

            Login();
            Assert.Equal("//DeviceConfigurationPage", Route);
            Assert.True(Locator<Services.IAuthenticationService>().LoginResults.IsLocalAuthentication);
        }

        [Fact]
        public void OfflineLoginIsRefusedThirtyDaysAfterTheLastOnlineLogin()
        {
            Login();
            Run("tap ExecuteLogout");
            var user = UserFactory.GetForDomainAndUser(Database, Domain, UserName);
            // Thirty-one days back puts the last online login one day beyond the thirty-day window
            // named by the test.
            user.LastServerLoginDate = DateTime.UtcNow.AddDays(-31);
            Database.Connection.Update(user);
            StopServer();

            Login();

            Assert.Equal("//LoginPage", Route);
            Assert.Contains(Phone.Lines, l => l.StartsWith("[snackbar] Your credentials have expired on this device"));
        }

        [Fact]
        public void SessionExpiryLogsTheUserOut()
        {
            Login();
            var session = SessionManager.Instance;
            try
            {
                // A one-second session runs out long before the 11-second wait ends.
                session.SessionDuration = TimeSpan.FromSeconds(1);
                session.ExtendSession();
                Run("wait 11");
                Assert.Equal("//LoginPage", Route);
                Assert.False(Locator<Services.IAuthenticationService>().IsLoggedIn());
            }
            finally
            {
                // SessionManager.Instance is shared with later tests in this process, so the
                // five-minute duration is set back even when an assertion fails.
                session.SessionDuration = TimeSpan.FromMinutes(5);
            }
        }
    }
}
