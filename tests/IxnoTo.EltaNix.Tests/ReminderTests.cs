/*
 * Tests the end-of-visit reminders of a scheduled visit. Starting the visit stores notification
 * records, and the due reminder is shown on the phone and marked as displayed. That mark goes to
 * the server with the next sync. Cancelling the visit deletes its records, so nothing is shown
 * later.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Tests
{
    public class ReminderTests : AppTest
    {
        /// <summary>Moves the end of Alice's scheduled visit so that the "15 minutes before" reminder falls due in a few seconds, then starts it.</summary>
        private Guid StartScheduledVisitEndingSoon()
        {
            var item = Store.Tables["Schedule"].Single(s => (int)s["ScheduleItemUID"] == 7001);
            // Ending 15 minutes and 20 seconds from now puts the 15-minute reminder about 20
            // seconds away, inside the 22-second wait of the tests.
            item["EndDate"] = DateTime.Now.AddMinutes(15).AddSeconds(20);
            Run("gps 39.9612 -82.9988");
            LoginToHome();
            Run("tap OpenScheduleCommand");
            Run($"tap StartScheduleCommand {SyncID(7001)}");
            Assert.Equal("//VisitDetailPage", Route);
            return VisitFactory.GetCurrentVisit(Database, 501, 100, false).Id;
        }

        [Fact]
        public void ReminderFiresWhenDueAndIsSentWithTheNextVisitsSync()
        {
            var visit = StartScheduledVisitEndingSoon();
            var records = NotificationRecordFactory.GetForVisitId(visit);
            // Three records are stored for the visit, and none of them has been shown yet.
            Assert.Equal(3, records.Count);
            Assert.All(records, r => Assert.Null(r.DisplayedTime));

            Run("wait 22");

            Assert.Contains(Phone.Lines, l => l.StartsWith("[notification] Clock out soon: This visit is scheduled to end at"));
            // Only one record's scheduled time has passed after the wait, and that record now has
            // a displayed time.
            Assert.NotNull(NotificationRecordFactory.GetForVisitId(visit).Single(r => r.ScheduledTime < DateTime.Now).DisplayedTime);
            Run("tap Options");
            Run("tap CancelVisitCommand");
            Run("tap OkButton_Clicked");
            Run("tap SyncCommand");
            Assert.Contains(Store.Notifications, n => (string)n["VisitId"] == visit.ToString() && n["DisplayedTime"].Type != Newtonsoft.Json.Linq.JTokenType.Null);
        }

        [Fact]
        public void CancelledVisitsRemindersNeverFire()
        {
            var visit = StartScheduledVisitEndingSoon();
            Run("tap Options");
            Run("tap CancelVisitCommand");
            Run("tap OkButton_Clicked");
            Assert.Equal("//MainPage", Route);
            Assert.Empty(NotificationRecordFactory.GetForVisitId(visit));

            Run("wait 22");
            Assert.DoesNotContain(Phone.Lines, l => l.StartsWith("[notification]"));
        }
    }
}
