/*
 * Moves admission care plans between the server payload and the local SQLite store, and reads them
 * back. SyncFromServer inserts or updates a plan by its Guid key. It then brings the plan's task
 * rows, and for goal-based plan types its goals, in line with the server copy. Delete removes
 * tasks, goals and interventions before the plan row.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;

using SQLite;


namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanFactory :AbstractFactory<AdmissionCarePlan>
	{
		/// <summary>
		/// The server copy is stamped with the local admission and enterprise before either write,
		/// so both insert and update store them.
		/// </summary>
		public static void SyncFromServer(IDatabaseConnection database, Guid admissionID, AdmissionCarePlan serverVersion, int enterpriseUID)
		{
			AdmissionCarePlan db = AdmissionCarePlanFactory.GetForID(database, serverVersion.Id);
			serverVersion.AdmissionID = admissionID;
			serverVersion.EnterpriseUID = enterpriseUID;

			// New plan: each downloaded task is linked to the plan's Id and inserted, with no
			// stored tasks to match.
			if (db == null)
			{
				// setting the admissionID here again just in case the serverVersion doesn't have it
				// as it is required for the database and we have the guard rails in place
				serverVersion.AdmissionID = admissionID;

                database.Connection.Insert(serverVersion);

                foreach(AdmissionCarePlanTask t in serverVersion.Tasks)
                {
                    t.AdmissionCarePlanID = serverVersion.Id;
                    database.Connection.Insert(t);
                }

                // Only these three plan types carry goals; for any other type the goal tables are
                // left unchanged.
                switch (serverVersion.CarePlanType)
                {
                    case CarePlanTypes.GoalsOutcomes:
                    case CarePlanTypes.OutcomesInterventions:
                    case CarePlanTypes.ISP:
                        AdmissionCarePlanGoalFactory.UpdateAdmissionCarePlanGoalsFromServer(serverVersion);
                        break;
                }
            }
			else
			{
				database.Connection.Update(serverVersion);

                if (serverVersion.Tasks?.Count > 0)
                {
                    // db was just read from the table, so its TasksDB loads the stored tasks,
                    // which are matched against the server list by AdmissionCarePlanTaskUID.
                    db.UpdateTasksFromServer(database, serverVersion);
                }
                else
                {
                    // sometimes the server will send down no tasks
                    // but we may have some saved from a previous sync
                    // if there are no tasks available, we need to clear out what's
                    // in the database, so remove any that are in the database
					// since the server sent an empty list
						foreach(AdmissionCarePlanTask t in AdmissionCarePlanTaskFactory.GetForAdmissionCarePlanID(database, db.Id))
						{
							database.Connection.Delete(t);
						}
                }

                switch (serverVersion.CarePlanType)
                {
                    case CarePlanTypes.GoalsOutcomes:
                    case CarePlanTypes.OutcomesInterventions:
                    case CarePlanTypes.ISP:
                        AdmissionCarePlanGoalFactory.UpdateAdmissionCarePlanGoalsFromServer(serverVersion);
                        break;
                }
            }
		}

		/// <summary>
		/// Copies each row of the query into a new list; an admission with no plans yields an empty
		/// list.
		/// </summary>
		public static List<AdmissionCarePlan> GetForAdmission(IDatabaseConnection database, Guid admissionID)
		{
			var acp = database.Connection.Table<AdmissionCarePlan>()
				.Where(x => x.AdmissionID == admissionID)
				;

			List<AdmissionCarePlan> result = new List<AdmissionCarePlan>();

			foreach(AdmissionCarePlan p in acp)
			{
				result.Add(p);
			}
			return result;
		}

		public static List<AdmissionCarePlan> GetForAdmissionUID(IDatabaseConnection database, int admissionUID)
		{
			var result = database.Connection.Table<AdmissionCarePlan>()
				.Where(x => x.AdmissionUID == admissionUID)
				.ToList();
				
			return result;
		}

		/// <summary>
		/// Loads the client's admissions for the enterprise, then keeps each plan whose CarePlanUID
		/// matches, so the result can span several admissions.
		/// </summary>
		public static List<AdmissionCarePlan> GetForClient(IDatabaseConnection database, int clientUID, int enterpriseUID, int carePlanUID)
		{
			List<AdmissionCarePlan> result = new List<AdmissionCarePlan>();

			List<Admission> adms = AdmissionFactory.GetForClientUID(database, clientUID, false, enterpriseUID);

			foreach(Admission a in adms)
			{
				List<AdmissionCarePlan> plans = GetForAdmission(database, a.Id);
				foreach (AdmissionCarePlan p in plans)
				{
					if (p.CarePlanUID == carePlanUID)
					{
						result.Add(p);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Any exception from the keyed Get, including the one raised when no row has that key,
		/// becomes null; SyncFromServer reads null as not stored yet.
		/// </summary>
		public static AdmissionCarePlan GetForID(IDatabaseConnection database, Guid id)
		{
			try
			{
				return database.Connection.Get<AdmissionCarePlan>(id);
			}
			catch
			{
				return null;
			}
		}

		public static AdmissionCarePlan GetForAdmissionCarePlanUID(int id, int enterpriseUID)
		{
			return AdmissionCarePlanFactory.GetForAdmissionCarePlanUID(AbstractFactory<AdmissionCarePlan>.DB, id, enterpriseUID);
		}

		public static AdmissionCarePlan GetForAdmissionCarePlanUID(IDatabaseConnection database, int id, int enterpriseUID)
		{
			try
			{
				// Loads every row matching both enterprise and plan UID and returns the first, or
				// null when none match or the query fails.
				return database.Connection.Table<AdmissionCarePlan>().Where(x => x.EnterpriseUID == enterpriseUID && x.AdmissionCarePlanUID == id).ToList().FirstOrDefault();
			}
			catch
			{
				return null;
			}
		}

		public static void Delete(IDatabaseConnection database, AdmissionCarePlan admissionCarePlan)
		{
			// TasksDB returns the in-memory task list when one is set, otherwise it queries the
			// stored tasks by the plan's Id.
			foreach(AdmissionCarePlanTask t in admissionCarePlan.TasksDB)
			{
				database.Connection.Delete(t);
			}

			switch(admissionCarePlan.CarePlanType)
			{
				case CarePlanTypes.GoalsOutcomes:
				case CarePlanTypes.OutcomesInterventions:
				case CarePlanTypes.ISP:
					// Goals is the in-memory list on the plan and is not read from the table here;
					// each goal's interventions load lazily by its SyncID and are deleted before
					// the goal.
					foreach(AdmissionCarePlanGoal g in admissionCarePlan.Goals)
					{
						g.Interventions?.ForEach(i => database.Connection.Delete(i));
						database.Connection.Delete(g);
					}
					break;
			}

			// The plan row goes last, after its children.
			database.Connection.Delete(admissionCarePlan);
		}
	}
}
