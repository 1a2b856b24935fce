/*
 * Stores links from enterprises, admissions and clients to default care plans in SQLite. The
 * factory reads them back filtered by enterprise, by admission sync ID, or by both. Each factory
 * method lets sqlite-net turn its Where into a query and copies the rows into a new list, which is
 * empty when nothing matches.
 */
#nullable enable
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class DefaultClientCarePlan
    {
        /// <summary>
        /// Each new instance gets a fresh GUID key, and loading from the table replaces it through
        /// the Id setter. Because Id is left out of JSON, an object built from JSON keeps its newly
        /// generated key.
        /// </summary>
        private Guid _Id = Guid.NewGuid();

        public DefaultClientCarePlan()
        {
        }

        [JsonIgnore]
        [PrimaryKey]
        public Guid Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        [Indexed]
        public int EnterpriseUID { get; set; } = 0;
        public int AdmissionUID { get; set; } = 0;
        public int ServiceUID { get; set; } = 0;
        public int CarePlanUID { get; set; } = 0;

        [Indexed]
        public Guid ClientSyncID { get; set; }
        [Indexed]
        public Guid AdmissionSyncID { get; set; }

        /// <summary>
        /// IsUpdated is neither stored nor serialized, so it exists only in memory.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsUpdated { get; set; } = false;
        
    }

    public class DefaultClientCarePlanFactory
    {

        public static List<DefaultClientCarePlan> GetForEnterpriseUID(IDatabaseConnection database, int enterpriseUID)
        {

            List<DefaultClientCarePlan> results = [];

            var resultsQuery = database.Connection.Table<DefaultClientCarePlan>().Where(x => x.EnterpriseUID == enterpriseUID);

            foreach (var item in resultsQuery)
            {
                results.Add(item);
            }


            return results;

        }

        public static List<DefaultClientCarePlan> GetForAdmissionUID(IDatabaseConnection database, int enterpriseUID, Guid admissionID)
        {

            List<DefaultClientCarePlan> results = [];

            var resultsQuery = database.Connection.Table<DefaultClientCarePlan>().Where(x => x.EnterpriseUID == enterpriseUID && x.AdmissionSyncID == admissionID);

            foreach (var item in resultsQuery)
            {
                results.Add(item);
            }


            return results;

        }



        /// <summary>
        /// Filters on AdmissionSyncID alone, without the enterprise check of the overload above.
        /// </summary>
        public static List<DefaultClientCarePlan> GetForAdmissionUID(IDatabaseConnection database, Guid admissionID)
        {

            List<DefaultClientCarePlan> results = [];

            var resultsQuery = database.Connection.Table<DefaultClientCarePlan>().Where(x => x.AdmissionSyncID == admissionID);

            foreach (var item in resultsQuery)
            {
                results.Add(item);
            }


            return results;

        }

    }
}
