/*
 * Case assignment row linking a worker to a client within an enterprise. The same Guid is stored
 * as the SQLite key Id and carried in JSON as SyncID.
 */
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class CaseAssignment
{
	[JsonIgnore]
	[PrimaryKey]
	public Guid Id
	{
		get { return SyncID; }
		set { SyncID = value; }
	}

	[Ignore]
	public Guid SyncID { get; set; }

	public int CaseAssignmentUID { get; set; }
    [Indexed]
    public int WorkerUID { get; set; }
	public int ClientUID { get; set; }
	public int EnterpriseUID { get; set; }

	[Ignore]
	public bool Delete { get; set; }

	[Ignore]
	public bool Changed { get; set; }

}
