/*
 * Stores one care plan goal, linked to its plan by AdmissionCarePlanID, and loads its
 * interventions on demand by the goal's SyncID.
 */
using System.Text.Json.Serialization;

using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanGoal : SyncID_PK
	{
		[JsonIgnore]
		public Guid AdmissionCarePlanID { get; set; }

		/// <summary>
		/// String forms of the two Guids, computed on each read and not stored.
		/// </summary>
		[Ignore]
		[JsonIgnore]
		public string AdmissionCarePlanID_s { get { return AdmissionCarePlanID.ToString(); } }

		[Ignore]
		[JsonIgnore]
		public string SyncID_s { get { return SyncID.ToString(); } }

		public int AdmissionCarePlanGoalUID { get;  set; }

		public int AdmissionCarePlanUID { get;  set; }

		public string Description { get;  set; }

		public string LongTermObjective { get;  set; }

		public string FullDescription { get;  set; }
		public string Reason { get;  set; }
		public string CompletionRequirements { get;  set; }
		public string MaterialsRequired { get;  set; }
		public int AdmissionCarePlanSectionUID { get;  set; }
		public int SequenceNumber { get;  set; }
		public short Status { get;  set; }

		public bool Delete { get; set; }

		public bool Changed { get; set; }

		private List<AdmissionCarePlanIntervention> _Interventions;
		/// <summary>
		/// This will query the db once
		/// </summary>
		[SQLite.Ignore]
		public List<AdmissionCarePlanIntervention> Interventions
		{
			get
			{
				// Once loaded, the list is kept even when empty, so later reads never query again.
				if (_Interventions == null)
				{
					_Interventions = AdmissionCarePlanInterventionFactory.GetInterventionsForGoal(this.SyncID);
				}
				return _Interventions;
			}
		}
		/// <summary>
		/// Calling this triggers the database load if the list has not been read yet.
		/// </summary>
		public bool HasInterventions()
		{
			bool result = Interventions?.Count > 0;
			return result;
		}
	}
}
