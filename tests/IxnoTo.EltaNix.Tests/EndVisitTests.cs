/*
 * Ends started visits as a care giver would and checks what reaches the server's store. The first
 * test checks a task and confirms the end. It then collects the client's signature and the
 * worker's, and completes the visit, after which nothing is left pending sync locally. The second
 * test moves the GPS out of the geofence, so the end is refused and the visit stays Started. It
 * then returns inside and ends the visit with an exception note instead of confirming.
 */
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class EndVisitTests : AppTest
    {
        [Fact]
        public void VisitEndsWithClientAndWorkerSignaturesAndIsUploaded()
        {
            var visit = StartVisit(1001, "39.9612 -82.9988");
            var id = visit.CurrentVisit.Id;
            // Tapping the label named after the task's VisitTaskID marks that task.
            Run($"tap lblTask{visit.TaskCodes.Single(t => t.Description == "Bathing").VisitTaskID}");
            Run("tap EndVisitCommand");
            Assert.True(visit.ShowConfirmPopup);
            Run("tap ConfirmOKCommand");

            Assert.Equal("//VisitSignaturePage", Route);
            Assert.Equal("Client", ViewModel<VisitSignaturePageViewModel>().EntityType);
            // Each signature needs strokes drawn on the pad before saving, and the first save
            // moves on to the worker's signature.
            Run("draw drwSignature 10,10 60,40 120,10");
            Run("tap cmdSave_Clicked");
            Assert.Equal("Worker", ViewModel<VisitSignaturePageViewModel>().EntityType);
            Run("draw drwSignature 5,30 50,5 95,30");
            Run("tap cmdSave_Clicked");
            Assert.Equal("//VisitDetailPage", Route);
            Run("tap CompleteEndVisitCommand");
            Run("tap OkButton_Clicked");

            Assert.Equal("//MainPage", Route);
            var uploaded = Store.Visits[id];
            Assert.Equal(8, (int)uploaded["EVVState"]);
            Assert.StartsWith("iVBORw0KGgo", (string)uploaded["ClientSignature"]);
            Assert.StartsWith("iVBORw0KGgo", (string)uploaded["WorkerSignature"]);
            Assert.Contains(uploaded["TaskCodes"], t => (int)t["TaskCodeUID"] == 11 && (int)t["Status"] == 1);
            Assert.Empty(VisitFactory.GetPendingSync(Database, 501, 100));
            // A further sync finds nothing to send and leaves the local visit completed.
            Run("tap SyncCommand");
            Assert.Empty(VisitFactory.GetPendingSync(Database, 501, 100));
            Assert.Equal(Visit.EVVStates.Completed, VisitFactory.GetVisitForTransactionID(Database, id).EVVState);
        }

        [Fact]
        public void EndingOutsideTheFenceIsRefusedAndAnExceptionNoteIsKept()
        {
            var visit = StartVisit(1002, "39.9700 -82.9900", 3002);
            var id = visit.CurrentVisit.Id;
            Run($"tap lblTask{visit.TaskCodes.Single(t => t.Description == "Meal preparation").VisitTaskID}");
            // This second GPS point lies far from the client's home, so the geofence check at the
            // end of the visit fails.
            Run("gps 40.5000 -83.5000");
            Run("tap CompleteEndVisitCommand");
            Run("tap ConfirmOKCommand");
            Assert.Contains("[snackbar] You must be inside the Geofence to end the visit. [Ok]", Phone.Lines);
            Assert.Equal(Visit.EVVStates.Started, VisitFactory.GetVisitForTransactionID(Database, id).EVVState);

            Run("gps 39.9700 -82.9900");
            Run("tap CompleteEndVisitCommand");
            // Answering No to the confirmation opens the exception choice instead of ending the
            // visit outright.
            Run("tap ConfirmNoCommand");
            Assert.True(visit.ShowExceptionTypes);
            Run("set CurrentVisit.IsExceptionTypeStartTime true");
            Run("set CurrentVisit.ExceptionNote Started late because of traffic.");
            Run("tap ConfirmOKCommand");

            Assert.Equal("//MainPage", Route);
            var uploaded = Store.Visits[id];
            Assert.Equal(8, (int)uploaded["EVVState"]);
            Assert.Equal((int)Visit.EVVExceptionTypes.StartTime, (int)uploaded["ExceptionType"]);
            Assert.Equal("Started late because of traffic.", (string)uploaded["ExceptionNote"]);
        }
    }
}
