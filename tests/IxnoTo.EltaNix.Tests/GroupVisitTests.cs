/*
 * Starts the group session of schedule item 7003 from the schedule and works on its member
 * clients. One test adds a client through the first offered option, records a task for that client
 * and checks that it reaches the local database. The other test moves a member to session 7006. It
 * first removes that session from the server's store so the save is refused, then restores it so
 * the move succeeds.
 */
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class GroupVisitTests : AppTest
    {
        private VisitDetailViewModel StartGroupVisit()
        {
            Run("gps 39.9500 -82.9700");
            LoginToHome();
            Run("tap OpenScheduleCommand");
            // SyncID turns 7003 into a Guid whose last group is its hex value, 000000001b5b.
            Run($"tap StartScheduleCommand {SyncID(7003)}");
            Assert.Equal("//VisitDetailPage", Route);
            var visit = ViewModel<VisitDetailViewModel>();
            Assert.True(visit.CurrentVisit.IsGroup);
            return visit;
        }

        [Fact]
        public void ClientIsAddedToTheGroupVisitAndDocumented()
        {
            var visit = StartGroupVisit();
            // The group starts with client 1005 alone, so the option picked below adds client
            // 1006.
            Assert.Equal(new[] { 1005 }, visit.CurrentVisit.GroupClients.Select(c => c.ClientUID));

            Run("tap AddGroupClientCommand");
            Run("set SelectedOption Options[0]");
            Run("tap SaveCommand");
            var eve = visit.CurrentVisit.GroupClients.Single(c => c.ClientUID == 1006);

            Run($"tap EditGroupClientCommand {eve.Id}");
            Assert.Equal("//VisitDetailPage/VisitGroupClientPage", Route);
            var lunch = ViewModel<VisitGroupClientViewModel>().TaskCodes.Single(t => t.Description == "Lunch");
            Run($"tap lblTask{lunch.VisitTaskID}");
            Run("tap SaveCommand");

            Assert.Equal("//VisitDetailPage", Route);
            var stored = VisitGroupClientFactory.GetForVisitID(Database, visit.CurrentVisit.Id).Single(c => c.ClientUID == 1006);
            Assert.True(stored.TaskCodes.Single(t => t.Description == "Lunch").IsChecked);
        }

        [Fact]
        public void GroupClientIsRescheduledToAnotherSession()
        {
            var visit = StartGroupVisit();
            var dan = visit.CurrentVisit.GroupClients.Single();
            Run($"tap EditGroupClientCommand {dan.Id}");
            Run("tap RescheduleCommand");
            Run("set SelectedOption RescheduleOptions[0]");
            // The server refuses while the chosen session is gone; the dialog stays open and ready to save again.
            var session = Store.Tables["Schedule"].Single(s => (int)s["ScheduleItemUID"] == 7006);
            Store.Tables["Schedule"].Remove(session);
            Run("tap SaveCommand");
            Assert.Equal("//VisitDetailPage/VisitGroupClientPage", Route);
            // The show output is cut at the heading of the reschedule dialog, so only the dialog's
            // own properties are searched for IsBusy.
            Assert.Contains("\n  IsBusy = False", Run("show").Split("shown over the page: VisitGroupClientRescheduleViewModel")[1]);
            Store.Tables["Schedule"].Add(session);
            Run("tap SaveCommand");

            Assert.Equal("//VisitDetailPage", Route);
            Assert.Contains("[snackbar] The client has been rescheduled [OK]", Phone.Lines);
            // After the move the visit has no group clients left, and the server's session 7006
            // lists admission 2005.
            Assert.Empty(VisitGroupClientFactory.GetForVisitID(Database, visit.CurrentVisit.Id));
            var moved = Store.Tables["Schedule"].Single(s => (int)s["ScheduleItemUID"] == 7006)["ScheduleGroupAdmissions"];
            Assert.Contains(moved, a => (int)a["AdmissionUID"] == 2005);
        }
    }
}
