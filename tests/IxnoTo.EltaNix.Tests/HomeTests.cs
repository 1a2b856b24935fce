/*
 * Checks the home page after a care-giver login: its welcome, sync time and pending count, and the
 * hours worked this week. It also checks navigation to the schedule, message and support pages,
 * and the employee portal link built from a token the server issues.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.ViewModels;
using Newtonsoft.Json.Linq;

namespace IxnoTo.EltaNix.Tests
{
    public class HomeTests : AppTest
    {
        [Fact]
        public void HomeShowsTheWorkersFiguresAndASyncBringsServerChanges()
        {
            LoginToHome();
            var home = ViewModel<MainPageViewModel>();
            Assert.Equal("Welcome to Ascend", home.WelcomeTitle);
            Assert.NotEqual("", home.LastSyncTime);
            Assert.Equal(0, home.PendingSyncCount);
            var hours = home.HoursWorkedCurrentWeek;

            // A copy of a stored visit under a new Id, lasting from 30 to 10 minutes ago, adds 20
            // minutes of work once synced, hence the 19 to 21 minute window.
            var visit = (JObject)Store.Visits.Values.First().DeepClone();
            visit["Id"] = Guid.NewGuid();
            visit["VisitStart"] = DateTime.Now.AddMinutes(-30);
            visit["VisitEnd"] = DateTime.Now.AddMinutes(-10);
            Store.Visits[(Guid)visit["Id"]] = visit;
            Run("tap SyncCommand");
            Assert.InRange((home.HoursWorkedCurrentWeek - hours).TotalMinutes, 19, 21);

            Run("tap OpenScheduleCommand");
            Assert.Equal("//ScheduleListPage", Route);
            Run("go ///MainPage");
            Assert.Contains("disabled or hidden", Run("tap ExceptionVisitsCommand"));
            Run("go MessageListPage");
            Assert.Equal("MessageListPage", Shell.CurrentPage.GetType().Name);
            Run("go SupportPage");
            var support = ViewModel<SupportViewModel>();
            Assert.Equal("support@ascend.example", support.Enterprise.SupportEMail);
            Assert.True(support.HasPhone);
        }

        [Fact]
        public void EmployeePortalOpensWithAServerToken()
        {
            LoginToHome();
            Run("tap ExecuteEmployeePortal");

            var token = Store.PortalTokens.Single();
            // The portal link ends with the token's UID and its two token parts joined by
            // asterisks, after the domain in upper case.
            Assert.Contains($"[launch] http://localhost:5080/portal/auth/mobileportal/ASCEND/{token["MobilePortalTokenUID"]}*{token["Token1"]}*{token["Token2"]}", Phone.Lines);
        }
    }
}
