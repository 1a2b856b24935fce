/*
 * Lists the worker's visits in three ways, as full history, as visits pending sync and as
 * exception visits, and opens each in the read-only history detail. A visit left running at the
 * client's home shows up in history next to a seeded completed visit. The running visit is the
 * only entry on the exception list.
 */
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class HistoryTests : AppTest
    {
        [Fact]
        public void HistoryPendingAndExceptionListsShowTheirVisits()
        {
            var running = StartVisit(1001, "39.9612 -82.9988").CurrentVisit.Id;
            // The seeded completed visit's Id, in the same zero-padded form that SyncID builds.
            var completed = new Guid("00000000-0000-0000-0000-00000000a001");

            Run("go VisitHistoryListPage");
            var history = ViewModel<VisitHistoryViewModel>();
            // Both sides are sorted because the test does not rely on the list's order; the index
            // of the completed visit is looked up the same way.
            Assert.Equal(new[] { completed, running }.OrderBy(g => g), history.Visits.Select(v => v.Id).OrderBy(g => g));
            Run("tap lvwVisits_ItemSelected " + history.Visits.ToList().FindIndex(v => v.Id == completed));
            Assert.Equal("//VisitHistoryListPage/HistoryVisitDetailPage", Route);
            var detail = ViewModel<VisitDetailViewModel>();
            Assert.Equal("Bob Green", detail.CurrentVisit.ClientName);
            Assert.False(detail.AllowTaskSelection);
            var task = detail.TaskCodes.First(t => t.IsTask);
            var wasChecked = task.IsChecked;
            // In history the task list is locked, so tapping a task leaves its checked state
            // unchanged.
            Run($"tap lblTask{task.VisitTaskID}");
            Assert.Equal(wasChecked, task.IsChecked);

            Run("go ///MainPage");
            Run("tap PendingVisitsCommand");
            Assert.Equal("//VisitHistoryPage", Route);
            Assert.Equal(VisitFactory.GetPendingSync(Database, 501, 100).Count, ViewModel<VisitHistoryViewModel>().Visits.Count);

            Run("go ///MainPage");
            Run("tap ExceptionVisitsCommand");
            Assert.Equal("//VisitHistoryPage", Route);
            var exceptions = ViewModel<VisitHistoryViewModel>();
            Assert.Equal(running, exceptions.Visits.Single().Id);
            Run("tap lvwVisits_ItemSelected 0");
            Assert.Equal("//VisitHistoryPage/HistoryVisitDetailPage", Route);
            Assert.Equal(running, ViewModel<VisitDetailViewModel>().CurrentVisit.Id);
        }
    }
}
