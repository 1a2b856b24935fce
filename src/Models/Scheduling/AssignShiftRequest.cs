/*
 * Plain data carrier for a shift assignment: device, admission, care plan and schedule item
 * identifiers plus a start date.
 */
using Newtonsoft.Json;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class AssignShiftRequest
    {
        public Guid DeviceUUID { get; set; }
        public Guid ID { get; set; }
        public int AdmissionUID { get; set; }
        public DateTime StartDate { get; set; }
        public int AdmissionCarePlanUID { get; set; }
        public long ScheduleItemUID { get; set; }
    }
}
