/*
 * Describes one section of an admission care plan, with its creation and update audit fields.
 */
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanSection
	{
		/// <summary>
		/// A new Guid is made for each instance, so a section has a key before insert; a loaded row
		/// replaces it through the setter.
		/// </summary>
		private Guid _ID = Guid.NewGuid();
		[Newtonsoft.Json.JsonIgnore]
		[PrimaryKey]
		public Guid Id
		{
			get
			{
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}
		[Newtonsoft.Json.JsonIgnore]
		public int EnterpriseUID { get; set; }

		public int AdmissionCarePlanSectionUID { get; set; }

		public int AdmissionCarePlanUID { get; set; }

		public string Description { get; set; }

		public int CreatedByUserUID { get; set; }

		public DateTime? CreationDate { get; set; }

		public int UpdatedByUserUID { get; set; }

		public DateTime? LastUpdate { get; set; }

		public int SequenceNumber { get; set; }

		public bool Delete { get; set; }

		public bool Changed { get; set; }
	}
}
