using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitTaskScoreFactory : AbstractFactory<VisitTaskScore>
    {
        public static bool InsertOrUpdate(VisitTaskScore t)
        {
            return Table.Where(e => e.ID == t.ID).Any()
                ? DB.Connection.Update(t) > 0
                : DB.Connection.Insert(t) > 0;
        }

        public static List<VisitTaskScore> GetForVisitTaskID(Guid visitTaskID)
        {
            return Table.Where(vts => vts.VisitTaskID == visitTaskID).ToList();
        }

        public static List<VisitTaskScore> GetAll()
        {
            return Table.ToList();
        }
    }
}
