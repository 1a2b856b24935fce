using IxnoTo.EltaNix.Services.Database;
using SQLite;
using Splat;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// A local notification scheduled on the device, kept until the server has its history.
    /// </summary>
    public class NotificationRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public DateTime ScheduledTime { get; set; }
        public DateTime? DisplayedTime { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public Guid? VisitId { get; set; }
        public NotificationMessageType MessageType { get; set; }
        public bool Synced { get; set; }
    }

    public static class NotificationRecordFactory
    {
        private static SQLiteConnection Connection => Locator.Current.GetService<IDatabaseConnection>().Connection;

        public static void Insert(NotificationRecord record)
        {
            Connection.Insert(record);
        }

        public static void Update(NotificationRecord record)
        {
            Connection.Update(record);
        }

        public static void Delete(NotificationRecord record)
        {
            Connection.Delete(record);
        }

        /// <summary>
        /// Marks a notification as shown to the user; the server learns it with the next sync.
        /// </summary>
        public static void CompleteNotification(int id)
        {
            var record = Connection.Table<NotificationRecord>().Where(x => x.ID == id).FirstOrDefault();
            if (record != null)
            {
                record.DisplayedTime = DateTime.Now;
                record.Synced = false;
                Connection.Update(record);
            }
        }

        public static List<NotificationRecord> GetForVisitId(Guid visitId)
        {
            return Connection.Table<NotificationRecord>().Where(x => x.VisitId == visitId).ToList();
        }

        /// <summary>
        /// The notifications whose history the server has not received yet.
        /// </summary>
        public static List<NotificationRecord> GetUnsynced()
        {
            return Connection.Table<NotificationRecord>().Where(x => !x.Synced).ToList();
        }
    }
}
