/*
 * Looks up interventions by the SyncID of their goal and removes single rows.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanInterventionFactory : AbstractFactoryWithSyncID<AdmissionCarePlanIntervention>
	{
		public static List<AdmissionCarePlanIntervention> GetInterventionsForGoal(Guid goalSyncID)
		{
			return AbstractFactory<AdmissionCarePlanIntervention>.Table
				.Where(x => x.AdmissionCarePlanGoalSyncID == goalSyncID).ToList();
		}

		/// <summary>
		/// Removes only this row; nothing linked to it is touched.
		/// </summary>
		public static void Delete(AdmissionCarePlanIntervention entity)
        {
			 Connection.Delete(entity);
        }
	}
}
