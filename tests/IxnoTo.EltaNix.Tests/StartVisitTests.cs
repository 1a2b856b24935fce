/*
 * Covers starting a visit from the client list. The worker logs in with a GPS fix, opens the visit
 * launcher, picks a client and, when needed, a care plan. The current visit is then read back from
 * the local Database. Refusals come from editing the fake server Store (weekly hour limits,
 * authorizations, support settings), from denying location permission, or from standing away from
 * the client. SelectClientAt must run after any Store edits, because logging in is what loads that
 * data onto the device.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class StartVisitTests : AppTest
    {
        /// <summary>
        /// Sets the GPS fix before logging in, checks that the launcher redirects to client
        /// selection, and waits before returning that page's view model.
        /// </summary>
        private VisitSelectClientViewModel SelectClientAt(string gps)
        {
            Run($"gps {gps}");
            LoginToHome();
            Run("go VisitLaunchPage");
            Assert.Equal("//VisitSelectClientPage", Route);
            Run("wait 3");
            return ViewModel<VisitSelectClientViewModel>();
        }

        [Fact]
        public void ClientWithOneCarePlanStartsAtOnce()
        {
            var select = SelectClientAt("39.9612 -82.9988");
            Assert.True(select.Clients.Single(c => c.ClientUID == 1001).IsInRange);
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            Assert.Equal("//VisitDetailPage", Route);
            var visit = VisitFactory.GetCurrentVisit(Database, 501, 100, false);
            Assert.Equal((1001, 3001, Visit.EVVStates.Started), (visit.ClientUID, visit.AdmissionCarePlanUID, visit.EVVState));
            Assert.Equal(5, visit.TaskCodes.Count);
        }

        [Fact]
        public void ClientWithTwoCarePlansStartsWithTheChosenOne()
        {
            SelectClientAt("39.9700 -82.9900");
            Run($"tap SelectClientCommand {SyncID(1002)}");
            Run("wait 2");
            // With two care plans, the app stops on the care plan picker instead of opening the
            // visit.
            Assert.Equal("//VisitSelectClientPage/VisitSelectCarePlanPage", Route);
            Assert.Equal(2, ViewModel<VisitSelectCarePlanViewModel>().CarePlans.Count);

            Run($"tap SelectCarePlanCommand {SyncID(3003)}");

            Assert.Equal("//VisitDetailPage", Route);
            var visit = VisitFactory.GetCurrentVisit(Database, 501, 100, false);
            Assert.Equal((1002, 3003), (visit.ClientUID, visit.AdmissionCarePlanUID));
        }

        [Fact]
        public void WorkerOverTheWeeksAllowedHoursIsRefused()
        {
            Store.Support["OverAuthWarningCount"] = 1;
            // A limit of 0.001 hours means any worked time exceeds it, and AddWorkedVisit supplies
            // that time.
            Store.Tables["WorkWeeks"].Single(w => (int)w["WorkerUID"] == 501)["MaximumHoursPerWeek"] = 0.001m;
            AddWorkedVisit();

            SelectClientAt("39.9612 -82.9988");
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            // The refusal appears as a confirmation message. After OK, the app stays on client
            // selection and no current visit exists.
            Assert.StartsWith("You have already worked over the allowed hours for the", ViewModel<VisitSelectClientViewModel>().ConfirmationModel.Message);
            Run("tap OkButton_Clicked");
            Assert.Equal("//VisitSelectClientPage", Route);
            Assert.Null(VisitFactory.GetCurrentVisit(Database, 501, 100, false));
        }

        /// <summary>A visit the worker did this week (or at the given start, for an hour), on the first seeded visit's admission or on another.</summary>
        private void AddWorkedVisit(int admissionUID = 0, DateTime? start = null)
        {
            // Subtracting DayOfWeek gives this week's Sunday at midnight. For example, on a
            // Wednesday (3) it is today minus 3 days.
            var weekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            // The deep clone keeps every other field of the first seeded visit; only the id, the
            // times and optionally the admission are replaced.
            var worked = (Newtonsoft.Json.Linq.JObject)Store.Visits.Values.First().DeepClone();
            worked["Id"] = Guid.NewGuid();
            // Uses one hour ago, clamped to the week start so the visit never falls into the
            // previous week. At Sunday 00:30, one hour ago is Saturday, so Sunday 00:00 is used
            // instead.
            worked["VisitStart"] = start ?? (DateTime.Now.AddHours(-1) > weekStart ? DateTime.Now.AddHours(-1) : weekStart);
            // Without a start, the visit ends five seconds ago; with a start, it lasts exactly one
            // hour.
            worked["VisitEnd"] = start?.AddHours(1) ?? DateTime.Now.AddSeconds(-5);
            if (admissionUID > 0)
            {
                worked["AdmissionUID"] = admissionUID;
            }
            Store.Visits[(Guid)worked["Id"]] = worked;
        }

        [Fact]
        public void OverTheAuthorizedHoursWithoutAWarningSettingTheVisitStarts()
        {
            Store.Support["OverAuthWarningCount"] = 3;
            Store.Support["PreventClockInOverAuthorizedHours"] = false;
            // The first authorization of admission 2001 is cut to a quantity of 0.001, and the
            // extra visit on that admission pushes the client over it.
            Store.Tables["Admissions"].Single(a => (int)a["AdmissionUID"] == 2001)["Authorizations"][0]["Quantity"] = 0.001m;
            AddWorkedVisit(2001);

            SelectClientAt("39.9612 -82.9988");
            Assert.True(Assert.Single(ViewModel<VisitSelectClientViewModel>().Clients, c => c.ClientUID == 1001).AuthorizationStatus.IsOverAuthHours());
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            // The client is flagged over its authorized hours, yet the visit still opens, because
            // PreventClockInOverAuthorizedHours is false here.
            Assert.Equal("//VisitDetailPage", Route);
        }

        [Fact]
        public void HoursAcrossAllProgramsCountFromTheWorkersOwnWeekStart()
        {
            // The worker's week starts some days before today (never on Sunday's day count), with a visit on each side of its start.
            var today = (int)DateTime.Today.DayOfWeek;
            // Going back four days lands on Sunday only when today is Thursday (4), so three days
            // are used then, giving Monday. On a Monday (1), four days back gives the previous
            // Thursday.
            var daysBack = today == 4 ? 3 : 4;
            var weekStart = DateTime.Today.AddDays(-daysBack);
            Store.Support["HourThresholdType"] = (int)MobileSupport.HourThresholdTypes.AcrossAllProgramTypes;
            Store.Tables["WorkWeeks"].Single(w => (int)w["WorkerUID"] == 501)["WorkWeekStartDay"] = (int)weekStart.DayOfWeek;
            // One visit starts an hour after the custom week start and one twelve hours before it,
            // so only the first falls inside the worker's own week.
            AddWorkedVisit(start: weekStart.AddHours(1));
            AddWorkedVisit(start: weekStart.AddHours(-12));

            var select = SelectClientAt("39.9612 -82.9988");

            var hours = VisitFactory.GetHoursWorked(Database, weekStart, weekStart.AddDays(7), 501, 100, 0, false, true);
            var sundayWeek = DateTime.Today.AddDays(-today);
            // The Sunday-based week must total differently, so the equality below shows the list
            // used the worker's own week start.
            Assert.NotEqual(VisitFactory.GetHoursWorked(Database, sundayWeek, sundayWeek.AddDays(7), 501, 100, 0, false, true), hours);
            Assert.Equal(hours, select.Clients.Single(c => c.ClientUID == 1001).CurrentHoursWorkedWeek);
        }

        [Fact]
        public void DefaultCarePlansJoinTheClientList()
        {
            // Alice's only plan now needs a schedule and she has a default plan; Bob's default plan is not on the device.
            Run("gps 39.9612 -82.9988");
            LoginToHome();
            var plan = Database.Connection.Table<Models.Clients.AdmissionCarePlan>().Single(p => p.AdmissionCarePlanUID == 3001);
            plan.RequireSchedule = true;
            // These edits go straight to the local Database after login, before the launcher
            // builds the client list.
            Database.Connection.Update(plan);
            foreach (var (admissionUID, carePlanUID) in new[] { (2001, 401), (2002, 9999) })
            {
                var admission = Models.Clients.AdmissionFactory.GetForAdmissionUID(Database, admissionUID, 100);
                Database.Connection.Insert(new Models.Clients.DefaultClientCarePlan { EnterpriseUID = 100, AdmissionUID = admissionUID, CarePlanUID = carePlanUID, ClientSyncID = admission.ClientSyncID, AdmissionSyncID = admission.SyncID });
            }
            Run("go VisitLaunchPage");
            Run("wait 3");

            var clients = ViewModel<VisitSelectClientViewModel>().Clients;
            Assert.Contains(clients, c => c.ClientUID == 1002);
            Assert.NotNull(clients.Single(c => c.ClientUID == 1001).AuthorizationStatus);
        }

        [Fact]
        public void WithoutLocationPermissionTheAppsSettingsOpen()
        {
            // Permissions.Answer sets what the permission request returns. A denied location makes
            // client selection show the location-services message.
            Microsoft.Maui.ApplicationModel.Permissions.Answer = Microsoft.Maui.ApplicationModel.PermissionStatus.Denied;
            var select = SelectClientAt("39.9612 -82.9988");
            Assert.StartsWith("Make sure location services is enabled", select.ConfirmationModel.Message);

            Run("tap OkButton_Clicked");

            // Phone.Lines records what the phone did. Tapping OK on the message opens the app's
            // own settings.
            Assert.Contains("[settings] the app's settings", Phone.Lines);
        }

        [Fact]
        public void ClientOutOfRangeIsRefused()
        {
            SelectClientAt("40.5000 -83.5000");
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            Assert.Equal("//VisitSelectClientPage", Route);
            // Standing away from the client leaves the app on client selection, shows a geofence
            // snackbar, and creates no visit.
            Assert.Contains("[snackbar] You must be inside the geofence to start this visit [OK]", Phone.Lines);
            Assert.Null(VisitFactory.GetCurrentVisit(Database, 501, 100, false));
        }
    }
}
