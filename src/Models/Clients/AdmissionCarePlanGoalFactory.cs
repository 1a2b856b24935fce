/*
 * Reads and writes care plan goals and keeps their interventions linked by the goal's SyncID.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanGoalFactory : AbstractFactory<AdmissionCarePlanGoal>
	{
		public static List<AdmissionCarePlanGoal> GetForAdmissionCarePlanID(Guid admissionCarePlanID)
		{
			return AbstractFactory<AdmissionCarePlanGoal>.Table
				.Where(x => x.AdmissionCarePlanID == admissionCarePlanID)
				.ToList();
		}

		public static void InsertOrUpdate(AdmissionCarePlanGoal goal, Guid admissionCarePlanID)
		{
			goal.AdmissionCarePlanID = admissionCarePlanID;
			AbstractFactoryWithSyncID<AdmissionCarePlanGoal>.InsertOrUpdate(goal);
			// The goal is written first; each intervention is then stamped with the goal's SyncID
			// before its own write, so the stored link matches.
			goal.Interventions?.ForEach(i =>
			{
				i.AdmissionCarePlanGoalSyncID = goal.SyncID;
			});
			goal.Interventions?.ForEach(AbstractFactoryWithSyncID<AdmissionCarePlanIntervention>.InsertOrUpdate);
		}

		public static void UpdateAdmissionCarePlanGoalsFromServer(AdmissionCarePlan serverVersion)
		{
			// Deletes stored goals the server no longer lists, with their interventions, then
			// writes each server goal. For example, stored A and B with server B and C deletes A
			// and writes B and C; an empty server list deletes all.
			GetForAdmissionCarePlanID(serverVersion.Id)
				.FindAll(t =>
				{
					return !(serverVersion.Goals?.Any(g => g.SyncID == t.SyncID) ?? true);
				})
				.ForEach(Delete);

			serverVersion.Goals?.ForEach(g =>
			{
				InsertOrUpdate(g, serverVersion.Id);
			});
		}

		public static void Delete(AdmissionCarePlanGoal admissionCarePlanGoal)
        {
            admissionCarePlanGoal.Interventions?.ForEach(AdmissionCarePlanInterventionFactory.Delete);

			Connection.Delete(admissionCarePlanGoal);
        }
	}
}
