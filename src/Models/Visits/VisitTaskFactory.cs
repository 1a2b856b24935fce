/*
 * Static queries and saves for visit tasks, using VisitTaskScoreFactory so a task's stored score
 * rows follow its Scores list.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitTaskFactory : AbstractFactory<VisitTask>
    {
        public static List<VisitTask> GetForVisitID(Guid visitID)
        {
            // Sorting runs in memory after ToList because SortOrder is computed and unmapped;
            // narrative tasks come last, ties broken by Description.
            return Table.Where(x => x.VisitID == visitID).ToList().OrderBy(x => x.SortOrder).ThenBy(x=>x.Description).ToList();
        }

        public static VisitTask GetForID(Guid id)
        {
            return Table.Where(x => x.ID == id).FirstOrDefault();
        }

        public static void DeleteOldRecords(IDatabaseConnection database)
        {
            List<Guid> allVisits = VisitFactory.GetAll(database).Select(x => x.Id).ToList();

            List<Guid> allVisitGroupClients = VisitGroupClientFactory.GetAll(database).Select(x => x.Id).ToList();

            // Group client Ids count as valid owners because group client tasks store that Id in
            // VisitID.
            foreach (Guid id in allVisitGroupClients)
            {
                allVisits.Add(id);
            }

            var visitTasks2delete = database.Connection.Table<VisitTask>().Where(x => !allVisits.Contains(x.VisitID));

            foreach (VisitTask visitTask in visitTasks2delete)
            {
                database.Connection.Delete(visitTask);
            }
        }

        public static void InsertOrUpdate(VisitTask visitTask)
        {
            InsertOrUpdate(DB, visitTask);
        }

        public static void InsertOrUpdate(IDatabaseConnection database, VisitTask visitTask)
        {
            if (visitTask.VisitTaskID > 0)
            {
                database.Connection.Update(visitTask);

                // Stored score rows absent from the in-memory Scores list are deleted.
                VisitTaskScoreFactory.GetForVisitTaskID(database, visitTask.ID).FindAll(x => visitTask.Scores?.Any(y => x.ID == y.ID) == false).ForEach(s => database.Connection.Delete(s));
            }
            else
            {
                database.Connection.Insert(visitTask);
            }

            // Each score is re-linked to the task's Guid ID, then inserted or updated.
            visitTask.Scores?.ForEach(s =>
            {
                s.VisitTaskID = visitTask.ID;
                VisitTaskScoreFactory.InsertOrUpdate(database, s);
            });
        }
    }
}
