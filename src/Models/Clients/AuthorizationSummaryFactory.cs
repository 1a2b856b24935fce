/*
 * Reads AuthorizationSummary rows, either all those for one admission or a single row by its
 * SyncID primary key.
 */
using IxnoTo.EltaNix.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class AuthorizationSummaryFactory
    {
        public static List<AuthorizationSummary> GetForAdmissionID(IDatabaseConnection database, Guid admissionID)
        {
            List<AuthorizationSummary> list = new List<AuthorizationSummary>();

            // Only AdmissionID is filtered and no ordering is applied, so rows come back in
            // whatever order the query yields.
            foreach (AuthorizationSummary summary in database.Connection.Table<AuthorizationSummary>().Where(x => x.AdmissionID == admissionID))
            {
                list.Add(summary);
            }

            return list;
        }

        public static AuthorizationSummary GetForID(IDatabaseConnection database, Guid id)
        {
            // Any exception, including a missing key, becomes a null return.
            try
            {
                return database.Connection.Get<AuthorizationSummary>(id);
            }
            catch
            {
                return null;
            }
        }
    }
}
