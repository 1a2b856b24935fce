/*
 * Stores workers' employments by clients and looks them up. GetForWorker first lets SQLite narrow
 * the rows to one worker's active employments in one enterprise. It then keeps, in memory, those
 * whose end date is unset or still counts on the given date.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// A worker employed by a client (client directed services).
    /// </summary>
    public class Employment
    {
        public enum EmploymentStatus
        {
            Inactive,
            Active
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public int WorkerUID { get; set; }
        public int ClientUID { get; set; }
        public int EnterpriseUID { get; set; }
        public EmploymentStatus Status { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public static class EmploymentFactory
    {
        /// <summary>
        /// The worker's active employments that have not ended by the date.
        /// </summary>
        public static List<Employment> GetForWorker(IDatabaseConnection database, int workerUID, DateTime asOf, int enterpriseUID)
        {
            // The worker, enterprise and status filter runs as SQL; the end-date test runs after
            // ToList, in memory. Adding a day means the end date itself still counts. An EndDate
            // at midnight of day D keeps any asOf before midnight of day D+1, and drops asOf at
            // that midnight or later.
            return database.Connection.Table<Employment>()
                .Where(x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID && x.Status == Employment.EmploymentStatus.Active)
                .ToList()
                .Where(x => x.EndDate == null || x.EndDate.Value.AddDays(1) > asOf)
                .ToList();
        }

        public static Employment GetForID(IDatabaseConnection database, Guid id)
        {
            // Gives null when no employment has the ID.
            return database.Connection.Table<Employment>().Where(x => x.Id == id).FirstOrDefault();
        }
    }
}
