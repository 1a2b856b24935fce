/*
 * Looks up stored User rows through the SQLite connection held by an IDatabaseConnection.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Account;

public class UserFactory
{
    public static User GetForSyncID(IDatabaseConnection database, Guid id)
    {
        try
        {
            // Get throws when no row has this key, and the catch turns that or any other failure
            // into null.
            return database.Connection.Get<User>(id);
        } catch
        {
            return null;
        }
    }

    public static User GetForDomainAndUser(IDatabaseConnection database, string domainName, string userName)
    {
        if (String.IsNullOrWhiteSpace(domainName) || String.IsNullOrWhiteSpace(userName))
        {
            return null;
        }

        // Domain and user name match case-insensitively, and Take(1) keeps only the first row when
        // several match.
        var users = database.Connection.Table<User>()
            .Where(x => x.DomainName.ToLower() == domainName.ToLower() && x.UserName.ToLower() == userName.ToLower())
            .Take(1)
            .ToList();

        if (users.Count > 0)
        {
            return users[0];
        }

        return null;
    }

    public static User[] GetAll(IDatabaseConnection database)
    {
        return database.Connection.Table<User>().ToArray();
    }

    public static bool HasUsers(IDatabaseConnection database)
    {
        return database.Connection.Table<User>().Count() > 0;
    }
}
