/*
 * Plain data record for one admission within a scheduled group item, with an integer start time, a
 * decimal duration, notes, client name and service.
 */
using Newtonsoft.Json;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class ScheduleGroupAdmission
    {
        public int ScheduleGroupAdmissionUID { get; set; }
        public int ScheduleItemEntityUID { get; set; }
        public int AdmissionUID { get; set; }
        public int StartTime { get; set; }
        public decimal Duration { get; set; }
        public string Notes { get; set; }
        public string ClientName { get; set; }
        public int ServiceUID { get; set; }
    }
}
