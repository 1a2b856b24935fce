/*
 * Holds a client UID, admission UID and device UUID, with no behavior.
 */
namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanSearchModel
	{
		public AdmissionCarePlanSearchModel() { }

		public int ClientUID { get; set; }

		public int AdmissionUID { get; set; }

		public Guid DeviceUUID { get; set; }
	}
}
