using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Workers
{
    /// <summary>
    /// Utility methods for querying for worker payroll work week information
    /// </summary>
    public class WorkerPayrollWorkWeekFactory
    {
        /// <summary>
        /// Gets the worker payroll work week setting for the specific client that this worker is assigned to. In theory
        /// a worker could have more than one pay roll arrangement though rare. Also a worker could be assigned to more than
        /// one client which means each client might have a different payroll arrangement. This method returns the worker
        /// pay roll arrangement for a specific client.
        /// </summary>
        /// <param name="database">The database connection</param>
        /// <param name="enterpriseUID">The identifier of the enterprise</param>
        /// <param name="workerUID">The identifier of the worker</param>
        /// <param name="clientUID">The identifier of the client</param>
        /// <returns>The workers payroll workweek setting for the specified client</returns>
        public static WorkerPayrollWorkWeek GetForWorkerAndClient(IDatabaseConnection database, int enterpriseUID, int workerUID, int clientUID)
        {
            // The filter is translated into SQL and not run until Count() is called. The
            // enterprise filter keeps other enterprises' records out.
            var query = database.Connection.Table<WorkerPayrollWorkWeek>().Where(x => x.EnterpriseUID == enterpriseUID && x.WorkerUID == workerUID && x.ClientUID == clientUID);

            // Count() and First() each run their own query. When several rows match the same
            // enterprise, worker and client, First() returns whichever row SQLite yields first,
            // since no ordering is applied.
            if (query.Count() > 0)
            {
                return query.First();
            }

            // Callers must handle null, returned when no row matches.
            return null;
        }

        /// <summary>
        /// Returns all of the payroll workweek settings that a worker has for all of the clients they are assigned to
        /// </summary>
        /// <param name="database">The database connection</param>
        /// <param name="enterpriseUID">The identifier of the enterprise</param>
        /// <param name="workerUID">The identifier of the worker</param>
        /// <returns>An array containing the workers payroll workweek settings</returns>
        public static WorkerPayrollWorkWeek[] GetForWorker(IDatabaseConnection database, int enterpriseUID, int workerUID)
        {
            var query = database.Connection.Table<WorkerPayrollWorkWeek>().Where(x => x.EnterpriseUID == enterpriseUID && x.WorkerUID == workerUID);

            // Returns an empty array, never null, when the worker has no rows.
            return query.ToArray();
        }
    }
}
