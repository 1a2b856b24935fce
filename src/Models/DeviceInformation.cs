using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// What the app knows about this device: its identity, owner and the server environment it talks to.
    /// </summary>
    public class DeviceInformation
    {
        public enum AssignmentTypes
        {
            Unassigned,
            CareGiver,
            Client
        }

        public enum Modes
        {
            Production,
            Staging,
            Development
        }

        [PrimaryKey]
        public int Id { get; set; } = 1;

        public Guid DeviceUUID { get; set; }
        public string PhoneNumber { get; set; }
        public string Description { get; set; }
        public AssignmentTypes AssignmentType { get; set; }
        public Modes Mode { get; set; }
        public bool EnableBiometricAuth { get; set; }
    }

    public static class DeviceInformationFactory
    {
        /// <summary>
        /// The device's information; the first call on a new device records it.
        /// </summary>
        public static DeviceInformation GetDeviceInformation(IDatabaseConnection database)
        {
            lock (database.Connection)
            {
                var device = database.Connection.Table<DeviceInformation>().FirstOrDefault();
                if (device == null)
                {
                    device = new DeviceInformation() { DeviceUUID = Guid.NewGuid() };
                    database.Connection.Insert(device);
                }
                return device;
            }
        }
    }
}
