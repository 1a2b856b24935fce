/*
 * Static persistence helpers that read and write visit group clients and their task rows through
 * the SQLite connection of the passed database. Insert assigns a fresh Guid and writes child tasks
 * keyed to it. Update falls back to Insert for unsaved records. DeleteOldRecords removes group
 * client rows whose visit no longer exists.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitGroupClientFactory
    {
        public static List<VisitGroupClient> GetForVisitID(IDatabaseConnection database, Guid visitID)
        {
            List<VisitGroupClient> visitGroupClients = new List<VisitGroupClient>();

            foreach (VisitGroupClient visitGroupClient in database.Connection.Table<VisitGroupClient>().Where(x => x.VisitID == visitID))
            {
                visitGroupClients.Add(visitGroupClient);
            }

            return visitGroupClients;
        }

        public static void Insert(IDatabaseConnection database, VisitGroupClient visitGroupClient)
        {
            // Only records with an empty Id are inserted; a record that already has an Id is left
            // untouched, so repeated calls create no duplicate row.
            if(visitGroupClient.Id == Guid.Empty)
            {
                visitGroupClient.Id = Guid.NewGuid();

                database.Connection.Insert(visitGroupClient);

                if (visitGroupClient.HasTaskCodes())
                {
                    foreach(VisitTask visitTask in visitGroupClient.TaskCodes)
                    {
                        // Each task's VisitID is set to the group client's new Id, which links the
                        // task to this record rather than to the visit.
                        visitTask.VisitID = visitGroupClient.Id;
                        database.Connection.Insert(visitTask);
                    }
                }
            }         
        }

        public static void Delete(IDatabaseConnection database, VisitGroupClient visitGroupClient)
        {
            // Child task rows are removed first, then the group client row itself.
            foreach (VisitTask visitTask in visitGroupClient.TaskCodes)
            {
                database.Connection.Delete(visitTask);
            }

            database.Connection.Delete(visitGroupClient);
        }

        public static void Update(IDatabaseConnection database, VisitGroupClient visitGroupClient, bool updateTaskCodes)
        {
            if (visitGroupClient.Id == Guid.Empty)
            {
                Insert(database, visitGroupClient);
                return;
            }

            database.Connection.Update(visitGroupClient);

            if (updateTaskCodes && visitGroupClient.HasTaskCodes())
            {
                foreach (VisitTask visitTask in visitGroupClient.TaskCodes)
                {
                    visitTask.VisitID = visitGroupClient.Id;

                    // A positive VisitTaskID means the row already has its auto-increment key and
                    // is updated; zero means it still needs an insert.
                    if (visitTask.VisitTaskID > 0)
                    {
                        database.Connection.Update(visitTask);
                    }
                    else
                    {
                        database.Connection.Insert(visitTask);
                    }
                }
            }
        }

        public static List<VisitGroupClient> GetAll(IDatabaseConnection database)
        {
            List<VisitGroupClient> visitGroupClients = new List<VisitGroupClient>();

            try
            {
                visitGroupClients = database.Connection.Table<VisitGroupClient>().ToList();
            }
            catch(Exception e)
            {
                // Read failures are reported and an empty list is returned instead of throwing.
                ExceptionHandler.TrackError(e);
            }

            return visitGroupClients;
        }

        public static void DeleteOldRecords(IDatabaseConnection database)
        {
            List<Guid> allVisits = VisitFactory.GetAll(database).Select(x => x.Id).ToList();

            // Rows whose VisitID matches no existing visit Id are removed; their task rows are not
            // deleted here.
            var visits2delete = database.Connection.Table<VisitGroupClient>().Where(x => !allVisits.Contains(x.VisitID));

            foreach (VisitGroupClient visitGroupClient in visits2delete)
            {
                database.Connection.Delete(visitGroupClient);
            }
        }
    }
}
