/*
 * Pairs an admission with the schedule item it moves from and the one it moves to.
 */
using SQLite;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class GroupClientRescheduleModel
    {
        public int AdmissionUID { get; set; }
        public long OriginalScheduleItemUID { get; set; }
        public long NewScheduleItemUID { get; set; }
    }
}
