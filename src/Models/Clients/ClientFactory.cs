/*
 * Builds client lists from SQLite: the clients a worker can work with, the members of a group
 * client together with their admissions, and single clients looked up by Guid or by number within
 * an enterprise. GetCaseAssignments gathers client numbers from case assignments, active
 * employments and the schedule, then runs a single Client query.
 */
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class ClientFactory
{
	public static List<Client> GetCaseAssignments(IDatabaseConnection database, int workerUID, int enterpriseUID)
	{
		List<Client> cases = new List<Client>();
		DateTime today = DateTime.Now;

		TableQuery<CaseAssignment> caseAssignments = database.Connection.Table<CaseAssignment>().Where(x => x.WorkerUID == workerUID && x.EnterpriseUID == enterpriseUID);
		TableQuery<Employment> employments = database.Connection.Table<Employment>().Where(x => x.WorkerUID == workerUID && x.Status == Employment.EmploymentStatus.Active && x.EnterpriseUID == enterpriseUID);

		List<int> clientUIDList = new List<int>();
		foreach (var item in caseAssignments)
		{
			clientUIDList.Add(item.ClientUID);
		}
		// Employment end dates are compared to the current time with a one-day grace, so an
		// employment ending at midnight of day D stays in until midnight of day D+1.
		foreach (var item in employments)
		{
			// if date has ended and the end date is older then today - skip it
			if (item.EndDate != null && item.EndDate.Value.AddDays(1) <= today)
				continue;
			clientUIDList.Add(item.ClientUID);
		}

		// Include cases in the schedule
		var schedule = ScheduleItemFactory.GetWorkerSchedule(database, workerUID, enterpriseUID, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(7)); // search a week in advance to be more accurate for shifts that start in advance
		// Only schedule items are checked for duplicates here. The list feeds a Contains filter
		// that sqlite-net turns into an IN clause, so a repeated number never repeats a client.
		foreach (var scheduleItem in schedule)
		{
			if (!clientUIDList.Contains(scheduleItem.ClientUID))
				clientUIDList.Add(scheduleItem.ClientUID);
		}

		TableQuery<Client> clients = database.Connection.Table<Client>().Where(x => x.EnterpriseUID == enterpriseUID && clientUIDList.Contains(x.ClientUID)).OrderBy(x => x.LastName).ThenBy(x => x.FirstName);
		foreach (var client in clients)
		{
			cases.Add(client);
		}

		return cases;
	}

	public static List<AdmissionInfo> GetGroupClients(IDatabaseConnection database, int clientUID, int enterpriseUID)
	{
        // Follows group memberships to admission IDs and loads those admissions. It then joins
        // each admission with every client row of the same number, producing one AdmissionInfo per
        // pair, sorted by last name and then first name.
        List<Guid> admissionIDs = database.Connection.Table<AdmissionGroupMembership>().Where(x => x.GroupClientUID == clientUID && x.EnterpriseUID == enterpriseUID).Select(x => x.AdmissionID).ToList();
		List<Admission> admissions = AdmissionFactory.GetForIDList(database, admissionIDs);
		List<int> clientUIDs = admissions.Select(x => x.ClientUID).ToList();
		TableQuery<Client> clients = database.Connection.Table<Client>().Where(x => clientUIDs.Contains(x.ClientUID));
		var clientAdmissions = admissions.Join(clients, a => a.ClientUID, c => c.ClientUID, (a, c) => new AdmissionInfo(c, a)).OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
        return clientAdmissions;
	}

    public static Client? GetClient(IDatabaseConnection database, Guid syncID)
	{
		try
		{
			return database.Connection.Get<Client>(syncID);
		}
		catch
		{
			return null;
		}
	}

	// added enterprise because clientUID may be duplicate between enterprises.
	public static Client? GetClient(IDatabaseConnection database, int clientUID, int enterpriseUID)
	{
		// Take(1) limits the query, and Count and First then run it separately. Null means no
		// client with that number exists in the enterprise.
		TableQuery<Client> clients = database.Connection.Table<Client>().Where(x => x.ClientUID == clientUID && x.EnterpriseUID == enterpriseUID).Take(1);
		if (clients.Count() > 0)
		{
			return clients.First();
		}
		return null;
	}
}
