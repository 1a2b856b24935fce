/*
 * Row model for how often a care plan task is actually performed between a start and an end date;
 * it is stored in SQLite and serialized to JSON.
 */
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class CarePlanTaskUtilization
	{
		[JsonIgnore]
		[PrimaryKey]
		public Guid Id
		{
			get { return _Id; }
			set { _Id = value; }
		}

		public int ClientUID { get; set; }
		public int AdmissionUID { get; set; }
		public int AdmissionCarePlanUID { get; set; }
		public int TaskCodeUID { get; set; }
		public int ActualFrequency { get; set; }
		public DateTime EndDate { get; set; }
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Each new instance gets a fresh Guid key. Id is excluded from JSON, so a deserialized
		/// object keeps its own new key rather than one from the payload.
		/// </summary>
		private Guid _Id = Guid.NewGuid();

		public int EnterpriseUID { get; set; }

		[Ignore]
		[JsonIgnore]
		public bool IsUpdated { get; set; }
	}
}
