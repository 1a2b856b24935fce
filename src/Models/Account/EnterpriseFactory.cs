/*
 * Looks up one stored enterprise by its EnterpriseUID key, returning null when the row is missing
 * or the read fails.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Account
{
    public sealed class EnterpriseFactory
    {
        public static Enterprise GetEnterprise(IDatabaseConnection database, int enterpriseUID)
        {
            try
            {
                return database.Connection.Get<Enterprise>(enterpriseUID);
            }
            catch
            {
                return null;
            }

        }
    }
}
