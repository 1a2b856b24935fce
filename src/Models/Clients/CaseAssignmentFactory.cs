/*
 * Looks up case assignments in SQLite by worker, with or without a client filter, or by their Guid
 * key. The list methods return empty lists when nothing matches, and the key lookup returns null.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class CaseAssignmentFactory
{
	public static List<CaseAssignment> GetForWorker(IDatabaseConnection database, int workerUID, int clientUID, int enterpriseUID)
	{
		List<CaseAssignment> caseList = new List<CaseAssignment>();
		var caseAssignmentResultSet = database.Connection.Table<CaseAssignment>().Where(x => x.WorkerUID == workerUID && x.ClientUID == clientUID && x.EnterpriseUID == enterpriseUID);
		foreach (var caseAssignment in caseAssignmentResultSet)
		{
			caseList.Add(caseAssignment);
		}
		return caseList;
	}

	public static List<CaseAssignment> GetForWorker(IDatabaseConnection database, int workerUID, int enterpriseUID)
	{
		List<CaseAssignment> caseList = new List<CaseAssignment>();
		var caseAssignmentResultSet = database.Connection.Table<CaseAssignment>().Where(x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID);
		foreach (var caseAssignment in caseAssignmentResultSet)
		{
			caseList.Add(caseAssignment);
		}
		return caseList;
	}

	/// <summary>
	/// Any exception from Get becomes null, including the one sqlite-net throws for a missing key,
	/// so callers must check the result for null.
	/// </summary>
	public static CaseAssignment? GetForID(IDatabaseConnection database, Guid id)
	{
		try
		{
			return database.Connection.Get<CaseAssignment>(id);
		}
		catch
		{
			return null;
		}
	}
}
