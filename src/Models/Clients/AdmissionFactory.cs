/*
 * Reconciles server admissions into the local SQLite store and offers lookups by client, admission
 * UID and id. UpdateFromServer first looks for a local row through GetForID. When none exists, it
 * inserts the admission with its care plans, authorization summaries and group memberships. When
 * one exists, it compares each child collection with the server copy, deletes the local rows the
 * server dropped, and inserts or updates the rest. The client lookups treat an admission as active
 * when DischargeDate is null or falls on or after today. UpdateFromServer, GetForID and
 * GetForIDList catch failures; the other lookups let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class AdmissionFactory
    {
        /// <summary>
        /// A null serverAdmission is ignored. Every failure is tracked and swallowed, so callers
        /// get no signal that the sync stopped partway.
        /// </summary>
        public static void UpdateFromServer(IDatabaseConnection database, Admission serverAdmission)
        {
            try
            {
                if (serverAdmission != null)
                {
                    var foundIt = false;
                    // GetForID returns null both when no row exists and when the lookup throws, so
                    // either case takes the insert branch.
                    var dbAdmission = GetForID(database, serverAdmission.Id);

                    if (dbAdmission == null)
                    {
                        //Insert server Admission into SqlLite
                        database.Connection.Insert(serverAdmission);
                        // Care plans are handed to AdmissionCarePlanFactory.SyncFromServer with
                        // the admission id and enterprise rather than inserted directly. CarePlans
                        // and Authorizations cannot be null here, because their getters create
                        // empty lists.
                        foreach (var carePlan in serverAdmission.CarePlans)
                        {
							AdmissionCarePlanFactory.SyncFromServer(database, serverAdmission.Id, carePlan, serverAdmission.EnterpriseUID);
                        }

                        foreach (var authorization in serverAdmission.Authorizations)
                        {
                            // Authorization summaries arrive without the local foreign key, so
                            // each one is stamped with this admission's Id before it is inserted.
                            authorization.AdmissionID = serverAdmission.Id; 
                            database.Connection.Insert(authorization);
                        }

                        if (serverAdmission.GroupClientUIDs?.Count > 0)
                        {
                            AdmissionGroupMembership groupMembership = null;

                            // Each UID becomes a new membership row with a fresh Guid; a UID
                            // repeated in the list produces one row per repetition.
                            foreach (var groupClientUID in serverAdmission.GroupClientUIDs)
                            {
                                groupMembership = new AdmissionGroupMembership()
                                {
                                    AdmissionID = serverAdmission.Id,
                                    AdmissionUID = serverAdmission.AdmissionUID,
                                    EnterpriseUID = serverAdmission.EnterpriseUID,
                                    GroupClientUID = groupClientUID,
                                    Id = Guid.NewGuid()
                                };
                                database.Connection.Insert(groupMembership);
                            }
                        }
                    }
                    else
                    {
                        //********************************
                        //Process group memberships
                        //********************************
                        var groupMemberships = AdmissionGroupMembershipFactory.GetForAdmissionID(database, serverAdmission.Id);

                        // When the server sends UIDs, local rows whose UID is missing from them
                        // are deleted and missing UIDs are inserted. A null or empty server list
                        // deletes every local membership. Example: local {5, 7} and server {7, 9}
                        // deletes 5, keeps 7 and inserts 9.
                        if (serverAdmission.GroupClientUIDs?.Count > 0)
                        {
                            if (groupMemberships.Count > 0)
                            {
                                foreach (var groupMembership in groupMemberships)
                                {
                                    if (!serverAdmission.GroupClientUIDs.Contains(groupMembership.GroupClientUID))
                                    {
                                        database.Connection.Delete(groupMembership);
                                    }
                                }
                            }

                            foreach (var clientUID in serverAdmission.GroupClientUIDs)
                            {
                                // Checks against the list read before the deletes; deleted rows
                                // never match, since their UIDs are absent from the server list.
                                // The list is not refreshed after inserts, so a repeated UID that
                                // is missing locally is inserted once per repetition.
                                if (!groupMemberships.Exists(x => x.GroupClientUID == clientUID))
                                {
                                    AdmissionGroupMembership groupMembership = new AdmissionGroupMembership()
                                    {
                                        AdmissionID = serverAdmission.Id,
                                        AdmissionUID = serverAdmission.AdmissionUID,
                                        EnterpriseUID = serverAdmission.EnterpriseUID,
                                        GroupClientUID = clientUID,
                                        Id = Guid.NewGuid()
                                    };
                                    database.Connection.Insert(groupMembership);
                                }
                            }
                        }
                        else
                        {
                            foreach (var groupMembership in groupMemberships)
                            {
                                database.Connection.Delete(groupMembership);
                            }
                        }

                        // get the care plans this admission already has
                        try
                        {
                            // Local care plans are read before the admission row is overwritten
                            // with the server copy; the comparison below uses only their Ids.
                            var carePlans = AdmissionCarePlanFactory.GetForAdmission(database, dbAdmission.Id);
                            database.Connection.Update(serverAdmission);

                            // If there are any of these care plans that are in the list from the server
                            // update the care plan so our copy is up to date.
                            // Otherwise, delete it
                            foreach (var carePlan in carePlans)
                            {
                                // Each local plan is scanned against the whole server list, so the
                                // work grows with local count times server count. A local plan
                                // with no Id match is removed through
                                // AdmissionCarePlanFactory.Delete.
                                foundIt = false;
                                foreach (var newCarePlan in serverAdmission.CarePlans)
                                {
                                    if (newCarePlan.Id == carePlan.Id)
                                    {
                                        foundIt = true;
                                        break;
                                    }
                                }

                                // The care plan wasn't found on the server so delete it locally
                                if (!foundIt)
                                {
                                    AdmissionCarePlanFactory.Delete(database, carePlan);
                                }
                            }

                            // Process admission care plans from the server
                            foreach (var carePlan in serverAdmission.CarePlans)
                            {
                                // Every server plan then goes through SyncFromServer with the
                                // local admission Id, which equals the server Id because the row
                                // was found by it.
                                AdmissionCarePlanFactory.SyncFromServer(database, dbAdmission.Id, carePlan, serverAdmission.EnterpriseUID);
                            }

                            // Summaries are matched by SyncID: a server summary already present
                            // locally is updated, otherwise it is inserted. Local summaries absent
                            // from the server list are then deleted. Unlike the insert branch,
                            // EnterpriseUID is copied from the admission here.
                            if (serverAdmission.Authorizations?.Count > 0)
                            {
                                var authSummaries = AuthorizationSummaryFactory.GetForAdmissionID(database, dbAdmission.Id);

                                foreach (var authSummary in serverAdmission.Authorizations)
                                {
                                    foundIt = false;

                                    authSummary.AdmissionID = dbAdmission.Id;
                                    authSummary.EnterpriseUID = serverAdmission.EnterpriseUID;

                                    for (var i = 0; i < authSummaries.Count; i++)
                                    {
                                        if (authSummaries[i].SyncID == authSummary.SyncID)
                                        {
                                            foundIt = true;
                                            database.Connection.Update(authSummary);
                                            break;
                                        }
                                    }

                                    if (!foundIt)
                                    {
                                        database.Connection.Insert(authSummary);
                                    }
                                }

                                // Check to see if any auth summaries exist locally
                                // that shouldn't be there
                                foreach (var authSummary in authSummaries)
                                {
                                    foundIt = false;

                                    foreach (var newAS in serverAdmission.Authorizations)
                                    {
                                        if (authSummary.SyncID == newAS.SyncID)
                                        {
                                            foundIt = true;
                                            break;
                                        }
                                    }

                                    if (!foundIt)
                                    {
                                        //remove this auth summary
                                        database.Connection.Delete(authSummary);
                                    }
                                }
                            }
                            else
                            {
                                // Delete all AuthorizationSummaries
                                foreach (var authSummary in AuthorizationSummaryFactory.GetForAdmissionID(database, dbAdmission.Id))
                                {
                                    // A null or empty server list clears every local summary for
                                    // this admission.
                                    database.Connection.Delete(authSummary);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in the care plan or authorization steps are tracked here,
                            // after the group membership changes have already been written.
                            ExceptionHandler.TrackError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        /// <summary>
        /// Client and enterprise are filtered in the query. With activeOnly set, admissions
        /// discharged before today are dropped. Example: if today is the 10th, a DischargeDate on
        /// the 9th is excluded, while one on the 10th, later, or null is kept.
        /// </summary>
        public static List<Admission> GetForClientUID(IDatabaseConnection database, int clientUID, bool activeOnly, int enterpriseUID)
        {
            var isActive = false;
            var objects = new List<Admission>();

            foreach (Admission o in database.Connection.Table<Admission>().Where(x => x.ClientUID == clientUID && x.EnterpriseUID == enterpriseUID))
            {
                isActive = true;

                if (activeOnly)
                {
                    if (o.DischargeDate != null && o.DischargeDate < DateTime.Today)
                    {
                        isActive = false;
                    }
                }

                if (isActive)
                {
                    objects.Add(o);
                }
            }


            return objects;
        }

        /// <summary>
        /// Uses the same active rule as GetForClientUID, but always applies it, and matches any
        /// client Guid in the list; an empty list matches nothing.
        /// </summary>
        public static List<Admission> GetForClientSyncIDList(IDatabaseConnection database, List<Guid> clientSyncIDList)
        {
            var isActive = false;
            var objects = new List<Admission>();

            foreach (Admission o in database.Connection.Table<Admission>().Where(x => clientSyncIDList.Contains(x.ClientSyncID)))
            {
                isActive = true;

                if (o.DischargeDate != null && o.DischargeDate < DateTime.Today)
                {
                    isActive = false;
                }

                if (isActive)
                {
                    objects.Add(o);
                }
            }


            return objects;
        }

        /// <summary>
        /// Same as GetForClientUID, but keyed by the client Guid and without an enterprise filter.
        /// </summary>
        public static List<Admission> GetForClientSyncID(IDatabaseConnection database, Guid clientSyncID, bool activeOnly)
        {
            var isActive = false;
            var objects = new List<Admission>();

            foreach (Admission o in database.Connection.Table<Admission>().Where(x => x.ClientSyncID == clientSyncID))
            {
                isActive = true;

                if (activeOnly)
                {
                    if (o.DischargeDate != null && o.DischargeDate < DateTime.Today)
                    {
                        isActive = false;
                    }
                }

                if (isActive)
                {
                    objects.Add(o);
                }
            }


            return objects;
        }

        /// <summary>
        /// Returns the first row that matches both UIDs, or null if none does; when several match,
        /// the database order decides which one is returned.
        /// </summary>
        public static Admission GetForAdmissionUID(IDatabaseConnection database, int admissionUID, int enterpriseUID)
        {
            Admission found = null;

            foreach (Admission o in database.Connection.Table<Admission>().Where(x => x.AdmissionUID == admissionUID && x.EnterpriseUID == enterpriseUID))
            {
                found = o;
                break;
            }

            return found;
        }

        /// <summary>
        /// sqlite-net's Get throws when no row has the key, so the catch turns both a missing row
        /// and any other failure into null.
        /// </summary>
        public static Admission GetForID(IDatabaseConnection database, Guid id)
        {
            try
            {
                return database.Connection.Get<Admission>(id);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any failure yields an empty list instead of an exception.
        /// </summary>
        public static List<Admission> GetForIDList(IDatabaseConnection database, List<Guid> ids)
        {
            try
            {
                return database.Connection.Table<Admission>().Where(x => ids.Contains(x.Id)).ToList();
            }
            catch
            {
                return new List<Admission>();
            }
        }
    }
}
