/*
 * Reads the addresses of entity type 9 for a client in an enterprise, or one address by its Guid
 * key, which gives null on any lookup exception.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class ClientAddressFactory
{
	public static List<ClientAddress> GetForClient(IDatabaseConnection database, int clientUID, int enterpriseUID, DateTime effectiveDate)
	{
		List<ClientAddress> clientAddress = new List<ClientAddress>();
		// Start dates are filtered in the query, but end dates are checked in memory with a
		// one-day grace. With a midnight effectiveDate, an address ending on day D is still
		// returned on day D+1.
		var addresses = database.Connection.Table<ClientAddress>().Where(x => x.EntityUID == clientUID && x.EnterpriseUID == enterpriseUID && x.EntityType == 9 && (x.StartDate == null || x.StartDate <= effectiveDate));

		foreach (var address in addresses)
		{
			if (address.EndDate != null && address.EndDate.Value.AddDays(1) < effectiveDate)
				continue;
			clientAddress.Add(address);
		}
		return clientAddress;
	}

	public static ClientAddress? GetClientAddress(IDatabaseConnection database, Guid id)
	{
		try
		{
			return database.Connection.Get<ClientAddress>(id);
		}
		catch
		{
			return null;
		}
	}
}
