using System.Text.Json.Serialization;

namespace IxnoTo.EltaNix.Models.Clients
{
	/// <summary>
	/// Table that stores care plan interventions
	/// </summary>
	public class AdmissionCarePlanIntervention : SyncID_PK
	{
		/// <summary>
		/// The goal link is local only, left out of JSON and filled from the owning goal's SyncID
		/// on save.
		/// </summary>
		[JsonIgnore]
		public Guid AdmissionCarePlanGoalSyncID { get; set; }
		/// <summary>
		/// Identifier in Ascend SQL
		/// </summary>
		public int AdmissionCarePlanInterventionUID { get; set; }
		/// <summary>
		/// Identifier for AdmissionCarePlanGoal from Ascend SQL Server
		/// </summary>
		public int AdmissionCarePlanGoalUID { get; set; }
		/// <summary>
		/// Care Plan Intervention Description
		/// </summary>
		public string Description { get; set; }

		public string FullDescription { get; set; }
		/// <summary>
		/// Order for the Care Plan Interventions to appear in the care plan
		/// </summary>
		public int SequenceNumber { get; set; }

		public CarePlanInterventionSchedule Schedule { get; set; }
		public short Frequency { get; set; }
		
		public short MaximumDaily { get; set; }
		/// <summary>
		/// Value indicating if more than one score is allowed on a 'Task'
		/// This is naming to match existing mobile code, could be 'IsScored'
		/// </summary>
		public bool AllowMultipleTaskScores { get; set; }
		public int ScoringMethodUID { get; set; }
		public string ScoringMethodDescription { get; set; }
		public string ScoringComments { get; set; }
		
		public bool Delete { get; set; }

		public bool Changed { get; set; }
		/// <summary>
		/// The systen had a ICarePlanIntervention for the mobile app to implement
		/// a standardized interface to talk about interventions. Probably would be good
		/// to follow the same pattern and update to use Description instead of this
		/// </summary>
		public string ImplementationStrategies { get; set; }

		/// <summary>
		/// Values are explicit because default JSON writes enums as numbers; renumbering would
		/// change how stored or received schedules are read.
		/// </summary>
		public enum CarePlanInterventionSchedule
		{
			None = 0,
			Daily = 1,
			Weekly = 2,
			BiWeekly = 3,
			SemiMonthly = 4,
			Monthly = 5
		}
	}
}
