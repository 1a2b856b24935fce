using System;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// The AdmissionGroupMembership class represents an assignment of a group to an admission record.
    /// </summary>
    public class AdmissionGroupMembership
    {
        /// <summary>
        /// Defaults to Guid.Empty, so callers must assign Id before saving; two unassigned rows
        /// would share one primary key.
        /// </summary>
        private Guid _Id = default(Guid);

        [PrimaryKey]
        public Guid Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        [Indexed]
        public Guid AdmissionID { get; set; }

        public int AdmissionUID { get; set; }

        [Indexed]
        public int GroupClientUID { get; set; }

        public int EnterpriseUID { get; set; }
    }
}
