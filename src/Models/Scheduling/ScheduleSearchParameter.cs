/*
 * Holds only a device Guid, with no other state or behavior.
 */
using System;
namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class ScheduleSearchParameters
    {
        public ScheduleSearchParameters()
        {
        }
        public Guid DeviceUUID { get; set; }
    }
}
