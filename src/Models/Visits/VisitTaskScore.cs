/*
 * Stored score entry linked to a visit task's Guid ID, keyed by its own Guid created on
 * construction.
 */
using SQLite;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitTaskScore
    {
        [Indexed]
        public Guid VisitTaskID { set; get; }
        public int CarePlanInterventionScoringMethodValueUID { get; set; }
        public string Note { set; get; }
        public DateTime Date { set; get; }
        [PrimaryKey]
        public Guid ID { set; get; } = Guid.NewGuid();
    }
}
