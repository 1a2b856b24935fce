/*
 * The body the device sends to sync: who the user and enterprise are, the device's identity,
 * description, code version and clock, and the last sync time. It also carries which kinds of
 * object it asks for, plus the visits and notification history it uploads.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// What the device sends to the server's SyncData.
    /// </summary>
    public class ServerSyncRequest
    {
        public int UserUID { get; set; }
        public Guid UserSyncID { get; set; }
        public int EnterpriseUID { get; set; }
        public long LastSyncTimeUTC { get; set; }
        public Guid DeviceUUID { get; set; }
        public string DevicePhoneNumber { get; set; }
        public string DeviceDescription { get; set; }
        public int DeviceAssignmentType { get; set; }
        public decimal CodeVersion { get; set; }
        public long DeviceTime { get; set; }
        public SyncObjectType[] ObjectTypes { get; set; }
        public Visit[] Visits { get; set; }
        public NotificationRecord[] NotificationHistory { get; set; }
    }
}
