/*
 * Saves and looks up scoring methods by UID through the Table and Connection members of
 * AbstractFactory. SaveAll upserts each item through InsertOrUpdate.
 */
using IxnoTo.EltaNix.Services.Database;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Factory used to interface with a database that stores scoring methods available in the app.
    /// </summary>
    public class CarePlanInterventionScoringMethodFactory : AbstractFactory<CarePlanInterventionScoringMethod>
    {
        public static void SaveAll(IEnumerable<CarePlanInterventionScoringMethod> scoringMethods)
        {
            // The input is materialized with ToList and then saved item by item, with no
            // transaction around the batch in this code.
            scoringMethods.ToList().ForEach(InsertOrUpdate);
        }

        public static CarePlanInterventionScoringMethod GetForScoringMethodUID(int scoringMethodUID)
        {
            // Returns null when no row has the UID.
            return Table.Where(s => s.CarePlanInterventionScoringMethodUID == scoringMethodUID).FirstOrDefault();
        }

        public static void InsertOrUpdate(CarePlanInterventionScoringMethod scoringMethod)
        {
            // An existence check by UID chooses Update or Insert, so a repeated UID replaces the
            // stored row instead of adding a duplicate. Each item costs one query plus one write.
            if (Table.Any(s => s.CarePlanInterventionScoringMethodUID == scoringMethod.CarePlanInterventionScoringMethodUID))
            {
                Connection.Update(scoringMethod);
                return;
            }

            Connection.Insert(scoringMethod);
        }
    }
}
