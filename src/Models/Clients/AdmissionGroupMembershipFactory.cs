/*
 * Static lookups over the AdmissionGroupMembership table: by group client and enterprise, by
 * admission, or by primary key. The list queries return empty lists when nothing matches, while
 * the key lookup returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Services.Database;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Creates instances of the client group membership class
    /// </summary>
    public class AdmissionGroupMembershipFactory
    {
        public static List<AdmissionGroupMembership> GetForClientUID(IDatabaseConnection database, int groupClientUID, int enterpriseUID)
        {
            // Both conditions must hold, so a matching group client UID under another enterprise
            // is left out.
            return database.Connection.Table<AdmissionGroupMembership>().Where(x => x.GroupClientUID == groupClientUID && x.EnterpriseUID == enterpriseUID).ToList();
        }

        public static List<AdmissionGroupMembership> GetForAdmissionID(IDatabaseConnection database, Guid admissionID)
        {
            return database.Connection.Table<AdmissionGroupMembership>().Where(x => x.AdmissionID == admissionID).ToList();
        }

        public static AdmissionGroupMembership GetForID(IDatabaseConnection database, Guid id)
        {
            // Get throws when no row has this key. The catch turns that, and any other failure of
            // the call, into null, so callers must check the result before using it.
            try
            {
                return database.Connection.Get<AdmissionGroupMembership>(id);
            }
            catch
            {
                return null;
            }
        }
    }
}
