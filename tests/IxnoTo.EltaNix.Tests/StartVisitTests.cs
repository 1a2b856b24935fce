using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class StartVisitTests : AppTest
    {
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
            Store.Tables["WorkWeeks"].Single(w => (int)w["WorkerUID"] == 501)["MaximumHoursPerWeek"] = 0.001m;
            var weekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            var worked = (Newtonsoft.Json.Linq.JObject)Store.Visits.Values.First().DeepClone();
            worked["Id"] = Guid.NewGuid();
            worked["VisitStart"] = DateTime.Now.AddHours(-1) > weekStart ? DateTime.Now.AddHours(-1) : weekStart;
            worked["VisitEnd"] = DateTime.Now.AddSeconds(-5);
            Store.Visits[(Guid)worked["Id"]] = worked;

            SelectClientAt("39.9612 -82.9988");
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            Assert.StartsWith("You have already worked over the allowed hours for the", ViewModel<VisitSelectClientViewModel>().ConfirmationModel.Message);
            Run("tap OkButton_Clicked");
            Assert.Equal("//VisitSelectClientPage", Route);
            Assert.Null(VisitFactory.GetCurrentVisit(Database, 501, 100, false));
        }

        [Fact]
        public void ClientOutOfRangeIsRefused()
        {
            SelectClientAt("40.5000 -83.5000");
            Run($"tap SelectClientCommand {SyncID(1001)}");
            Run("wait 2");

            Assert.Equal("//VisitSelectClientPage", Route);
            Assert.Contains("[snackbar] You must be inside the geofence to start this visit [OK]", Phone.Lines);
            Assert.Null(VisitFactory.GetCurrentVisit(Database, 501, 100, false));
        }
    }
}
