/*
 * Fetches a client's phones of entity type 9 in an enterprise that are in effect on a date, or one
 * phone by Guid, which gives null on any lookup exception.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class ClientPhoneFactory
{
    public static List<ClientPhone> GetForClient(IDatabaseConnection database, int clientUID, int enterpriseUID, DateTime effectiveDate)
   {
        List<ClientPhone> phones = new List<ClientPhone>();
        var phoneResultSet = database.Connection.Table<ClientPhone>().Where(x => x.EntityUID == clientUID && x.EnterpriseUID == enterpriseUID && x.EntityType == 9);

        // Both date checks run in memory. A start after effectiveDate excludes the phone, and an
        // end date gets the same one-day grace as in ClientAddressFactory.
        foreach (var phone in phoneResultSet)
        {
            if (phone.StartDate.HasValue)
            {
                if (phone.StartDate.Value > effectiveDate)
                    continue;
            }
            if (phone.EndDate.HasValue)
            {
                if (phone.EndDate.Value.AddDays(1) < effectiveDate)
                    continue;
            }
            phones.Add(phone);
        }
        return phones;
    }

    public static ClientPhone? GetClientPhone(IDatabaseConnection database, Guid id)
    {
        try
        {
            return database.Connection.Get<ClientPhone>(id);
        }
        catch
        {
            return null;
        }
    }
}
