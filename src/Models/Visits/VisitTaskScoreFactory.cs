/*
 * Static reads and upserts for visit task scores; overloads without a database argument use DB.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitTaskScoreFactory : AbstractFactory<VisitTaskScore>
    {
        public static bool InsertOrUpdate(VisitTaskScore t)
        {
            return InsertOrUpdate(DB, t);
        }

        public static bool InsertOrUpdate(IDatabaseConnection database, VisitTaskScore t)
        {
            // Upserts by Guid: a row with the same ID is updated, otherwise inserted; returns true
            // when at least one row changed.
            return database.Connection.Table<VisitTaskScore>().Where(e => e.ID == t.ID).Any()
                ? database.Connection.Update(t) > 0
                : database.Connection.Insert(t) > 0;
        }

        public static List<VisitTaskScore> GetForVisitTaskID(Guid visitTaskID)
        {
            return GetForVisitTaskID(DB, visitTaskID);
        }

        public static List<VisitTaskScore> GetForVisitTaskID(IDatabaseConnection database, Guid visitTaskID)
        {
            // Filters on the task's Guid, not its integer key.
            return database.Connection.Table<VisitTaskScore>().Where(vts => vts.VisitTaskID == visitTaskID).ToList();
        }

        public static List<VisitTaskScore> GetAll()
        {
            return Table.ToList();
        }
    }
}
