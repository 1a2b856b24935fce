/*
 * Groups available schedule items with a client's scheduling preferences. Both lists start empty
 * rather than null, so a model with no data can still be enumerated without null checks.
 */
using System.Collections.Generic;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class AvailalbeShiftsModel
    {
        public List<ScheduleItem> ScheduleItems { get; set; } = new List<ScheduleItem>();
        public List<ClientSchedulingPreference> SchedulingPreferences { get; set; } = new List<ClientSchedulingPreference>();
    }

    public class ClientSchedulingPreference
    {
        public int ClientSchedulingPreferenceUID { get; set; }
        public int ClientUID { get; set; }
        public int SchedulingPreferenceUID { get; set; }
        public short Preference { get; set; }
        public string TextPreference { get; set; }
        public string Description { get; set; }
    }
}
