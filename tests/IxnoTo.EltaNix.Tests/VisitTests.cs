/*
 * Drives an open visit through its detail page (tasks, notes, goal scores, clock-in changes and
 * cancelling) and checks the stored visit each time. StartVisit opens a visit for a client at a
 * GPS fix and returns the detail view model. Its CurrentVisit id is then used to read the stored
 * copy through Stored.
 */
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class VisitTests : AppTest
    {
        private const string AliceHome = "39.9612 -82.9988";
        private const string BobHome = "39.9700 -82.9900";

        /// <summary>
        /// Reads the visit back from the local Database by its id, so assertions see what was saved
        /// rather than the on-screen copy.
        /// </summary>
        private static Visit Stored(Guid id) => VisitFactory.GetVisitForTransactionID(Database, id);

        [Fact]
        public void TasksValuesAndNotesAreStored()
        {
            var visit = StartVisit(1001, AliceHome);
            var tasks = visit.TaskCodes;
            var bathing = tasks.Single(t => t.Description == "Bathing");
            var pressure = tasks.Single(t => t.Description == "Blood pressure (systolic)");
            var narrative = tasks.Single(t => t.Description == "Visit narrative");
            // The walking task is addressed by its index, because set commands reach TaskCodes by
            // position.
            var walking = tasks.IndexOf(tasks.Single(t => t.Description == "Time walking (minutes)"));

            Run($"tap lblTask{bathing.VisitTaskID}");
            Run($"set TaskCodes[{tasks.IndexOf(pressure)}].StringValue 128");
            Run($"set TaskCodes[{walking}].Hours 1");
            Run($"set TaskCodes[{walking}].Minutes 30");
            // The note editor opens from the narrative task's button, and each step is checked to
            // return ok.
            Assert.StartsWith("ok", Run($"tap btnNote{narrative.VisitTaskID}"));
            Assert.StartsWith("ok", Run("set Content Walked to the park and back."));
            Assert.StartsWith("ok", Run("tap SaveButton_Clicked"));
            Run("go ///MainPage");

            var stored = Stored(visit.CurrentVisit.Id).TaskCodes;
            Assert.True(stored.Single(t => t.Description == "Bathing").IsChecked);
            Assert.Equal("128", stored.Single(t => t.Description == "Blood pressure (systolic)").StringValue);
            Assert.Equal("Walked to the park and back.", stored.Single(t => t.Description == "Visit narrative").StringValue);
            // Hours and minutes are stored as decimal hours in StringValue: 1 hour and 30 minutes
            // becomes 1 + 30/60 = 1.5.
            Assert.Equal("1.5", stored.Single(t => t.Description == "Time walking (minutes)").StringValue);
            // StartCommand on the main page reopens the current visit, and its bathing task is
            // still checked.
            Run("tap StartCommand");
            Assert.Equal("//VisitDetailPage", Route);
            Assert.True(ViewModel<IxnoTo.EltaNix.ViewModels.Visits.VisitDetailViewModel>().TaskCodes.Single(t => t.Description == "Bathing").IsChecked);
        }

        [Fact]
        public void ScoreOfAGoalTaskIsStored()
        {
            var visit = StartVisit(1002, BobHome, 3003);
            Assert.Equal("Prepare a simple meal independently", visit.CurrentVisit.Goals.Single().Description);

            Run("tap EditScoreTaskCommand #0");
            // Picks the second scoring value. The stored score then carries that value's UID and
            // the note, and the goal task's status becomes Yes.
            Run("set ScoreModel.Scores[0].SelectedValue ScoreModel.ScoringMethodValues[1]");
            Run("set ScoreModel.Scores[0].Note Needed one prompt.");
            Run("tap ScoreModel.SaveCommand");

            var score = VisitTaskScoreFactory.GetAll().Single();
            Assert.Equal(12, score.CarePlanInterventionScoringMethodValueUID);
            Assert.Equal("Needed one prompt.", score.Note);
            Assert.Equal(VisitTask.Statuses.Yes, Stored(visit.CurrentVisit.Id).TaskCodes.Single().Status);

            // Tapping the info icon opens the goal's intervention detail page, with the
            // intervention as its binding context.
            Run("tap info48.png");
            Assert.Equal("//VisitDetailPage/VisitGoalInterventionDetailPage", Route);
            Assert.Equal("Prompt through each step", ((Models.Clients.GoalAndIntervention)Shell.CurrentPage.BindingContext).Intervention.Description);
        }

        [Fact]
        public void ClockInChangeAndCancelling()
        {
            var visit = StartVisit(1001, AliceHome);
            Run("tap Options");
            Run("tap ToggleModifyClockInCommand");
            Run("tap OkButton_Clicked");
            // Confirming the clock-in toggle marks the start time as modified before any reason is
            // chosen.
            Assert.True(visit.CurrentVisit.IsStartTimeModified);
            Run("set SelectedModifiedStartReason ModificationReasons[1]");

            // The first cancel is dismissed with CancelCommand and keeps the visit open. Only
            // OkCommand on the second attempt cancels the visit and returns to the main page.
            Run("tap CancelVisitCommand");
            Run("tap CancelCommand");
            Assert.Equal("//VisitDetailPage", Route);
            Run("tap Options");
            Run("tap CancelVisitCommand");
            Run("tap OkCommand");

            Assert.Equal("//MainPage", Route);
            Assert.Equal(Visit.EVVStates.Cancelled, Stored(visit.CurrentVisit.Id).EVVState);
            Assert.False(ViewModel<MainPageViewModel>().HasCurrentVisit);
        }
    }
}
