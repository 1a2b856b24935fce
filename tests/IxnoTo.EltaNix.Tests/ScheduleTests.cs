/*
 * Opens the worker's schedule at a given GPS point and tests what the geofence allows. A visit
 * starts only at the client's home, a second visit is refused while one runs, and a start outside
 * the fence is refused. The in-range flags also update as the phone moves. The worker also picks
 * up an open shift, which then joins the schedule. A failed assignment with the server down leaves
 * the shift list usable.
 */
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Schedules;

namespace IxnoTo.EltaNix.Tests
{
    public class ScheduleTests : AppTest
    {
        /// <summary>
        /// This GPS point falls inside the geofence of schedule item 7001 but not of 7002.
        /// </summary>
        private const string AliceHome = "39.9612 -82.9988";

        private ScheduleListViewModel OpenSchedule(string gps)
        {
            Run($"gps {gps}");
            LoginToHome();
            Run("tap OpenScheduleCommand");
            Assert.Equal("//ScheduleListPage", Route);
            return ViewModel<ScheduleListViewModel>();
        }

        [Fact]
        public void ScheduledVisitStartsInsideTheGeofenceAndOnlyOnce()
        {
            var schedule = OpenSchedule(AliceHome);
            Assert.True(schedule.ScheduleItems.Single(s => s.ScheduleItemUID == 7001).IsInRange);
            Assert.False(schedule.ScheduleItems.Single(s => s.ScheduleItemUID == 7002).IsInRange);

            Run($"tap StartScheduleCommand {SyncID(7001)}");

            Assert.Equal("//VisitDetailPage", Route);
            var visit = VisitFactory.GetCurrentVisit(Database, 501, 100, false);
            Assert.Equal(7001, visit.ScheduleItemUID);
            Assert.Equal(Visit.EVVStates.Started, visit.EVVState);
            // Starting sets both the local visit and its schedule item to Started.
            Assert.Equal(ScheduleItem.ScheduleStatuses.Started, ScheduleItemFactory.GetForScheduleItemID(Database, SyncID(7001)).ScheduleStatus);

            Run("go ///ScheduleListPage");
            // Item 7003 is refused because the visit of 7001 is still in progress, and the page
            // stays on the schedule with the confirmation message.
            Run($"tap StartScheduleCommand {SyncID(7003)}");
            Assert.Equal("//ScheduleListPage", Route);
            Assert.StartsWith("There is a visit already in progress", schedule.ConfirmationModel.Message);
        }

        [Fact]
        public void GeofenceFollowsTheGPSAlsoAfterReturningToTheSchedule()
        {
            var schedule = OpenSchedule(AliceHome);
            Run("go ///MainPage");
            // The wait spends time on the home page, so the schedule is reopened later rather than
            // straight away.
            Run("wait 11");
            Run("tap OpenScheduleCommand");
            Assert.True(schedule.ScheduleItems.Single(s => s.ScheduleItemUID == 7001).IsInRange);

            Run("gps 40.5000 -83.5000");
            // The same schedule model is checked after the move, so its in-range flag must change
            // without reopening the page.
            Run("wait 11");

            Assert.False(schedule.ScheduleItems.Single(s => s.ScheduleItemUID == 7001).IsInRange);
        }

        [Fact]
        public void ScheduledVisitOutsideTheGeofenceIsRefused()
        {
            var schedule = OpenSchedule("40.5000 -83.5000");
            Run($"tap StartScheduleCommand {SyncID(7001)}");

            Assert.Equal("//ScheduleListPage", Route);
            Assert.Equal("You are outside the geofence.  You need to be in the home in order to start the visit.", schedule.ConfirmationModel.Message);
            Assert.Null(VisitFactory.GetCurrentVisit(Database, 501, 100, false));
        }

        [Fact]
        public void PickedUpShiftAppearsOnTheSchedule()
        {
            var schedule = OpenSchedule(AliceHome);
            Assert.DoesNotContain(schedule.ScheduleItems, s => s.ScheduleItemUID == 7005);
            Run("go AvailableShiftsPage");
            var shifts = ViewModel<AvailableShiftsViewModel>();
            // Item 7005 is the only open shift and is not yet on the worker's schedule.
            Assert.Equal(7005, shifts.ScheduleItems.Single().ScheduleItemUID);

            Run($"tap AssignScheduleCommand {SyncID(7005)}");

            Assert.Contains("[snackbar] This visit has been assigned to you. [OK]", Phone.Lines);
            Assert.Empty(shifts.ScheduleItems);
            Run("go ScheduleListPage");
            Assert.Contains(schedule.ScheduleItems, s => s.ScheduleItemUID == 7005 && s.ClientName == "Carol White");
        }

        [Fact]
        public void ShiftAssignmentWithTheServerDownLeavesTheListReady()
        {
            OpenSchedule(AliceHome);
            Run("go AvailableShiftsPage");
            var shifts = ViewModel<AvailableShiftsViewModel>();
            // The assignment is tapped with the server stopped, and the list must keep its one
            // shift and leave its busy state.
            StopServer();

            Run($"tap AssignScheduleCommand {SyncID(7005)}");

            Assert.False(shifts.IsBusy);
            Assert.Single(shifts.ScheduleItems);
        }
    }
}
