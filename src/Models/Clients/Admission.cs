/*
 * Represents one client admission as a single object that serves three roles: a SQLite row, a JSON
 * payload from the server, and an in-memory holder of its care plans and authorizations. Id and
 * SyncID expose one Guid under two names, so the database sees a primary key and JSON sees SyncID.
 * The related lists load lazily. The plain getters create empty lists so deserialization and sync
 * loops never see null. The DB-suffixed getters load from the database through the Splat locator,
 * and each pair shares one backing field. IsUserAuthorized grants access from employment records
 * or from case assignments, depending on IsCDS.
 */
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using Splat;

using IxnoTo.EltaNix.Models.Workers;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class Admission
    {
        /// <summary>
        /// Backing fields shared by each plain list property and its DB-loading twin; null means
        /// nothing has been set or loaded yet.
        /// </summary>
        private List<AdmissionCarePlan> _CarePlans;
        private List<DefaultClientCarePlan> _DefaultCarePlans;
        private List<AuthorizationSummary> _Authorizations;

        /// <summary>
        /// Primary key for SQLite but hidden from JSON. It reads and writes SyncID, which is the
        /// reverse (serialized, not stored), so one Guid travels under both names.
        /// </summary>
        [JsonIgnore, PrimaryKey]
        public Guid Id
        {
            get { return SyncID; }
            set { SyncID = value; }
        }

        [Ignore]
        public Guid SyncID { get; set; }

        [Indexed]
        public int AdmissionUID { get; set; }

        public int EnterpriseUID { get; set; }

        [Indexed]
        public int ClientUID { get; set; }

        public Guid ClientSyncID { get; set; }

        public int AdmissionType { get; set; }

        public string AdmissionTypeAbbreviation { get; set; }

        public DateTime? AdmissionDate { get; set; }

        public DateTime? DischargeDate { get; set; }

        public bool IsCDS { get; set; }

        [Indexed]
        public int GroupClientUID { get; set; }

        /// <summary>
        /// Never returns null, because a missing list is replaced by an empty one, so
        /// UpdateFromServer can loop over it even when the server sent none. Reading it first fills
        /// the shared field, after which CarePlansDB no longer queries the database.
        /// </summary>
        [Ignore]
        public List<AdmissionCarePlan> CarePlans
        {
            get
            {
                if (this._CarePlans == null)
                {
                    this._CarePlans = new List<AdmissionCarePlan>();
                }

                return this._CarePlans;
            }
            set
            {
                this._CarePlans = value;
            }
        }

        /// <summary>
        /// Loads the care plans for this Id from the database on the first read only. If the shared
        /// field was already filled by CarePlans or a setter, that list is returned unchanged.
        /// Needs an IDatabaseConnection registered with the Splat locator.
        /// </summary>
        [JsonIgnore, Ignore]
        public List<AdmissionCarePlan> CarePlansDB
        {
            get
            {
                if (this._CarePlans == null)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();
                    this._CarePlans = AdmissionCarePlanFactory.GetForAdmission(database, this.Id);
                }
                return this._CarePlans;
            }
            set
            {
                this._CarePlans = value;
            }
        }

        /// <summary>
        /// Read-only, loaded once and keyed by SyncID, which holds the same value as Id; later
        /// reads return the cached list even if the database has changed.
        /// </summary>
        [JsonIgnore, Ignore]
        public List<DefaultClientCarePlan> DefaultCarePlans
        {
            get
            {
                if (this._DefaultCarePlans == null)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();
                    this._DefaultCarePlans = DefaultClientCarePlanFactory.GetForAdmissionUID(database, this.SyncID);
                }

                return this._DefaultCarePlans;
            }
        }

        /// <summary>
        /// Like CarePlans, never null, and it shares its field with AuthorizationsDB, so reading
        /// this first leaves AuthorizationsDB with an empty list instead of a database load.
        /// </summary>
        [Ignore]
        public List<AuthorizationSummary> Authorizations
        {
            get
            {
                if (this._Authorizations == null)
                {
                    this._Authorizations = new List<AuthorizationSummary>();
                }

                return this._Authorizations;
            }
            set
            {
                this._Authorizations = value;
            }
        }

        [JsonIgnore, Ignore]
        public List<AuthorizationSummary> AuthorizationsDB
        {
            get
            {
                if (this._Authorizations == null)
                {
                    var database = Locator.Current.GetService<IDatabaseConnection>();
                    this._Authorizations = AuthorizationSummaryFactory.GetForAdmissionID(database, this.Id);
                }

                return this._Authorizations;
            }
            set
            {
                this._Authorizations = value;
            }
        }

        /// <summary>
        /// Server-sent group client UIDs, not stored on this row; UpdateFromServer turns them into
        /// AdmissionGroupMembership rows. May be null.
        /// </summary>
        [Ignore]
        public List<int> GroupClientUIDs { get; set; }

        [Ignore]
        public bool Delete { get; set; }

        [Ignore]
        public bool Changed { get; set; }

        /// <summary>
        /// Returns true on the first matching record. A null or empty list counts as no match,
        /// because a null Count compares false against 0. Example: a CDS admission for client 42
        /// passes only with an Active employment for client 42, while a non-CDS admission passes
        /// with any case assignment for client 42.
        /// </summary>
        public bool IsUserAuthorized(List<Employment> employmentList, List<CaseAssignment> caseAssignments)
        {
            var isAuthorized = false;

            if (this.IsCDS)
            {
                if (employmentList?.Count > 0)
                {
                    foreach (var employment in employmentList)
                    {
                        if (employment.ClientUID == this.ClientUID && employment.Status == Employment.EmploymentStatus.Active)
                        {
                            isAuthorized = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (caseAssignments?.Count > 0)
                {
                    foreach (var caseAssignment in caseAssignments)
                    {
                        if (caseAssignment.ClientUID == this.ClientUID)
                        {
                            isAuthorized = true;
                            break;
                        }
                    }
                }
            }

            return isAuthorized;
        }
    }
}
