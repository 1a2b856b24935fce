/*
 * Exchanges data between the local database and a server through an injected HTTP client. RunSync
 * uploads pending visits and notification history, then merges the returned clients, care plans,
 * visits, schedules and work-week rows into local tables; the smaller methods post one search or
 * command each. Most calls first read the stored device record and choose a token through
 * InitializeHttpClientToken. The device-based calls reach the server only when a user sync ID is
 * given and the client reports a valid token. RunSync raises Definitions.IsSyncing while it runs
 * and, in its finally block, clears it and broadcasts a ServerSyncCompletedMessage, which is the
 * only completion signal RunSyncNow and ScheduleSync give.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Services.Database;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using Splat;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Holds only static entry points; the public constructor does no work, so an instance carries
    /// no state between calls and every method takes its database and HTTP client as arguments.
    /// </summary>
    public class ServerSyncService
    {
        public ServerSyncService() { }

        /// <summary>
        /// Chooses a bearer token for httpClient and returns the User the caller should act as.
        /// With an empty userSyncID, the stored current user drives both choices and its User row's
        /// token is preferred over the CurrentUser row's own token. With a given ID, that User's
        /// token is tried first and the current user's token is the fallback. When no candidate
        /// token is non-blank, SetToken is not called, which is why every caller checks
        /// IsValidToken afterwards.
        /// </summary>
        static User InitializeHttpClientToken(IDatabaseConnection database, Guid userSyncID, IHttpClient httpClient)
        {
            User user = null;
            CurrentUser currentUser = null;
            if (userSyncID == Guid.Empty)
            {
                // With no sync ID, the first row returned by GetAll decides both the User looked
                // up and the fallback token; when no current-user rows exist nothing is set and a
                // blank User is returned below.
                var users = CurrentUserFactory.GetAll(database);
                if (users.Any())
                {
                    currentUser = users.First();
                    user = UserFactory.GetForSyncID(database, currentUser.SyncID);
                    // The null-conditional covers a current user whose SyncID has no User row:
                    // that case, like a User with a blank token, falls through to the CurrentUser
                    // row's own token.
                    if (!string.IsNullOrWhiteSpace(user?.Token))
                    {
                        httpClient.SetToken(user.Token);
                    }
                    else if (!string.IsNullOrWhiteSpace(currentUser.Token))
                    {
                        httpClient.SetToken(currentUser.Token);
                    }
                }
            }
            else
            {
                user = UserFactory.GetForSyncID(database, userSyncID);
                if (!string.IsNullOrWhiteSpace(user?.Token))
                {
                    httpClient.SetToken(user.Token);
                }
                else
                {
                    // The current user is loaded only when the requested User is missing or has no
                    // token, so on the happy path currentUser stays null.
                    currentUser = CurrentUserFactory.GetCurrentUser(database);
                    if (currentUser != null && !string.IsNullOrWhiteSpace(currentUser.Token))
                    {
                        httpClient.SetToken(currentUser.Token);
                    }
                }
            }
            // Callers never receive null: a missing User becomes a blank instance that carries the
            // current user's WorkerUID when one was read. Example: a given sync ID with no User
            // row takes the fallback above, so the placeholder gets that current user's WorkerUID
            // while all its other fields keep their defaults.
            if (user == null)
            {
                user = new User();
                if (currentUser != null)
                {
                    user.WorkerUID = currentUser.WorkerUID;
                }
            }
            return user;
        }

        /// <summary>
        /// Runs one full or partial sync on a thread-pool task. The result is true only when
        /// pending visits went into the request and nothing later reset it; a failed response or an
        /// exception during the exchange sets it back to false. objectTypes holds SyncObjectTypes
        /// values as ints, and null or empty means a full sync. The cancellation token is checked
        /// once, before any work starts.
        /// </summary>
        public static async Task<bool> RunSync(CancellationToken token, Guid userSyncID, int[] objectTypes, IHttpClient httpClient, IDatabaseConnection database, IAnalyticsService analyticsService)
        {
            bool retval = false;
            await Task.Run(async () =>
            {
                // This check sits before the try, so a cancelled token throws straight out of
                // Task.Run to the awaiting caller without setting IsSyncing, without cleanup and
                // without sending the completion message.
                token.ThrowIfCancellationRequested();

                try
                {
                    // Raised before any database or network work and cleared only in the finally
                    // block below, so it is true for the whole time this task is inside the try.
                    Definitions.IsSyncing = true;
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    User user = null;
                    int workerUID = 0;
                    // Without a stored device record nothing is sent and neither analytics event
                    // is tracked, but execution still reaches the month-old cleanup after this
                    // block.
                    var device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        analyticsService.TrackEvent("Sync Starting", new Dictionary<string, string> { { "Time", DateTime.Now.ToString() } }, true);

                        user = InitializeHttpClientToken(database, userSyncID, httpClient);
                        // InitializeHttpClientToken never returns null, so workerUID is the
                        // resolved user's WorkerUID, or the placeholder's copied or default value
                        // when no User row was found.
                        workerUID = user?.WorkerUID ?? 0;

                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            // An empty userSyncID still resolves a token above but skips the whole
                            // exchange; only the two analytics events and the cleanup happen.
                            if (httpClient.IsValidToken)
                            {
                                bool syncVisits = false;
                                List<SyncObjectType> types = new List<SyncObjectType>();
                                // if objectTypes is empty do a full sync
                                if (objectTypes != null && objectTypes.Length > 0)
                                {
                                    // Example: objectTypes { (int)SyncObjectTypes.Visits, t } for
                                    // some other type t puts both values into types and sets
                                    // syncVisits, so pending visits are uploaded; objectTypes { t
                                    // } alone sends only that filter and uploads no visits.
                                    foreach (var type in objectTypes)
                                    {
                                        if (type == (int)SyncObjectTypes.Visits)
                                        {
                                            syncVisits = true;
                                        }
                                        types.Add((SyncObjectType)type);
                                    }
                                }
                                else
                                {
                                    // always send visits on full sync to keep them up to date in the json response array
                                    syncVisits = true;
                                }
                                // LastSyncTimeUTC comes from the user row and is rewritten at the
                                // end of each successful sync, so each request carries the
                                // previous successful sync time; a placeholder user sends its
                                // default value.
                                var request = new ServerSyncRequest
                                {
                                    UserUID = user.UserUID,
                                    LastSyncTimeUTC = user.LastSyncTimeUTC,
                                    DeviceUUID = device.DeviceUUID,
                                    DevicePhoneNumber = device.PhoneNumber,
                                    DeviceDescription = device.Description,
                                    DeviceAssignmentType = (int)device.AssignmentType,
                                    CodeVersion = Convert.ToDecimal(appBuild),
                                    UserSyncID = userSyncID,
                                    EnterpriseUID = user.EnterpriseUID,

                                };
                                // ObjectTypes is assigned only for a partial sync; on a full sync
                                // the property keeps whatever default ServerSyncRequest gives it.
                                if (objectTypes != null && objectTypes.Length > 0)
                                {
                                    request.ObjectTypes = types.ToArray();
                                }

                                if (syncVisits)
                                {
                                    // Pending visits are the ones VisitFactory reports for this
                                    // worker and enterprise. Notification history is attached only
                                    // when at least one visit is pending, and only in that case is
                                    // the result set to true.
                                    var pending = VisitFactory.GetPendingSync(database, workerUID, user.EnterpriseUID);
                                    request.Visits = pending.ToArray();
                                    if (request.Visits.Length > 0)
                                    {
                                        request.NotificationHistory = NotificationRecordFactory.GetUnsynced().ToArray();
                                        retval = true;
                                    }
                                }
                                // This inner try covers the POST and every merge step below. No
                                // transaction is opened here, so an exception in one table step
                                // leaves the earlier steps written, skips the later ones and
                                // returns false, while the outer flow still tracks "Sync
                                // Completed" and runs the cleanup.
                                try
                                {
                                    // Stamped immediately before posting, so the value is the send
                                    // time in UTC ticks rather than the time the request was
                                    // built.
                                    request.DeviceTime = DateTime.UtcNow.Ticks;
                                    var response = await httpClient.PostData<ServerSyncResponse>("MobileConfiguration/SyncData", request);
                                    //sucessful response
                                    if (response != null && response.Status == SyncStatus.Success)
                                    {
                                        // The device's biometric flag follows the server on every
                                        // successful response, even when no other data came down.
                                        device.EnableBiometricAuth = response.EnableBiometricAuth;
                                        database.Connection.Update(device);

                                        // Sent visits are marked as synced, by copying
                                        // CurrentVersion into SyncVersion, only after a Success
                                        // status; a failed post or error status leaves their
                                        // SyncVersion unchanged.
                                        if (request.Visits?.Length > 0)
                                        {
                                            // now that the data has been sent to the server update the sync versions
                                            foreach (var visit in request.Visits)
                                            {
                                                visit.SyncVersion = visit.CurrentVersion;
                                            }
                                            database.Connection.UpdateAll(request.Visits, true);
                                            // Each uploaded notification record is flagged Synced
                                            // and written one at a time through
                                            // NotificationRecordFactory, which is called without
                                            // the database argument that the other factories take.
                                            request.NotificationHistory?.ToList().ForEach(n =>
                                            {
                                                n.Synced = true;
                                                NotificationRecordFactory.Update(n);
                                            });
                                        }

                                        // save each client
                                        bool hasClients = false;
                                        // Clients are upserted by SyncID and stamped with the
                                        // user's EnterpriseUID. hasClients records that the
                                        // response carried any clients, and the case-assignment
                                        // step below relies on it when no assignments arrive.
                                        if (response.Clients?.Length > 0)
                                        {
                                            hasClients = true;
                                            foreach (var client in response.Clients)
                                            {
                                                client.EnterpriseUID = user.EnterpriseUID;
                                                var existingClient = ClientFactory.GetClient(database, client.SyncID);
                                                if (existingClient != null)
                                                {
                                                    database.Connection.Update(client);
                                                }
                                                else
                                                {
                                                    database.Connection.Insert(client);
                                                }
                                            }
                                        }

                                        // save each admission
                                        if (response.Admissions?.Length > 0)
                                        {
                                            // Admission merging is handed entirely to
                                            // AdmissionFactory.UpdateFromServer once the
                                            // enterprise stamp is applied.
                                            foreach (var admission in response.Admissions)
                                            {
                                                admission.EnterpriseUID = user.EnterpriseUID;
                                                AdmissionFactory.UpdateFromServer(database, admission);
                                            }
                                        }

                                        // save client addresses
                                        if (response.ClientAddresses?.Length > 0)
                                        {
                                            // Addresses are matched by Id. An inactive incoming
                                            // address deletes the stored match, and an inactive
                                            // address with no stored match is skipped, so this
                                            // response only ever stores active addresses. Example:
                                            // an address stored locally that arrives with
                                            // IsActive() false is removed; one that is absent
                                            // locally and inactive is ignored.
                                            foreach (var address in response.ClientAddresses)
                                            {
                                                address.EnterpriseUID = user.EnterpriseUID;
                                                var existingAddrss = ClientAddressFactory.GetClientAddress(database, address.Id);
                                                if (existingAddrss != null)
                                                {
                                                    if (address.IsActive())
                                                    {
                                                        database.Connection.Update(address);
                                                    }
                                                    else
                                                    {
                                                        database.Connection.Delete(existingAddrss);
                                                    }
                                                }
                                                else if (address.IsActive())
                                                {
                                                    database.Connection.Insert(address);
                                                }
                                            }
                                        }

                                        // save client phones
                                        if (response.ClientPhones?.Length > 0)
                                        {
                                            // Phones follow the same rules as addresses: match by
                                            // Id, update when active, delete the stored record
                                            // when inactive, and never insert an inactive
                                            // newcomer.
                                            foreach (var phone in response.ClientPhones)
                                            {
                                                phone.EnterpriseUID = user.EnterpriseUID;
                                                var existingPhoneNumber = ClientPhoneFactory.GetClientPhone(database, phone.Id);
                                                if (existingPhoneNumber != null)
                                                {
                                                    if (phone.IsActive())
                                                    {
                                                        database.Connection.Update(phone);
                                                    }
                                                    else
                                                    {
                                                        database.Connection.Delete(existingPhoneNumber);
                                                    }
                                                }
                                                else if (phone.IsActive())
                                                {
                                                    database.Connection.Insert(phone);
                                                }
                                            }
                                        }

                                        // save each case assignment
                                        if (response.CaseAssignments?.Length > 0)
                                        {
                                            // A non-empty assignment list is treated as the
                                            // complete set for this worker. Stored assignments
                                            // whose Id is missing from it are deleted first, then
                                            // each incoming one is updated or inserted by Id.
                                            // Example: stored Ids {1, 2} and response Ids {2, 3}
                                            // delete 1, update 2 and insert 3.
                                            var existingAssignments = CaseAssignmentFactory.GetForWorker(database, workerUID, user.EnterpriseUID);
                                            bool assignmentInResponse = false;
                                            foreach (var assignment in existingAssignments)
                                            {
                                                assignmentInResponse = false;
                                                foreach (var responseAssignment in response.CaseAssignments)
                                                {
                                                    if (responseAssignment.Id == assignment.Id)
                                                    {
                                                        assignmentInResponse = true;
                                                        break;
                                                    }
                                                }
                                                // if it was not in the response delete it
                                                if (!assignmentInResponse)
                                                {
                                                    database.Connection.Delete(assignment);
                                                }
                                            }
                                            // now update everything that came down
                                            foreach (var assignment in response.CaseAssignments)
                                            {
                                                assignment.EnterpriseUID = user.EnterpriseUID;
                                                var existingAssignment = CaseAssignmentFactory.GetForID(database, assignment.Id);
                                                if (existingAssignment != null)
                                                {
                                                    database.Connection.Update(assignment);
                                                }
                                                else
                                                {
                                                    database.Connection.Insert(assignment);
                                                }
                                            }
                                            // no need to bulk update/insert since most of the time there are going to be 1 or 2 of these.
                                        }
                                        else if (hasClients)// go ahead and remove them since there are no valid case assignments
                                        {
                                            // Reached when the response has no assignments but
                                            // does have clients: every stored assignment for this
                                            // worker is deleted. When the response has neither,
                                            // stored assignments are left untouched.
                                            var existingAssignments = CaseAssignmentFactory.GetForWorker(database, workerUID, user.EnterpriseUID);
                                            foreach (var assignment in existingAssignments)
                                            {
                                                database.Connection.Delete(assignment);
                                            }
                                        }

                                        // save each care plan common tasks
                                        if (response.CarePlanUtilization?.Length > 0)
                                        {
                                            // Utilization rows are matched on
                                            // AdmissionCarePlanUID, TaskCodeUID and EndDate. Every
                                            // stored match, not just the first, takes the incoming
                                            // ActualFrequency and StartDate and is flagged
                                            // IsUpdated, and an incoming row with no match is
                                            // inserted. Example: stored (plan 7, task 3, end D1)
                                            // with incoming (7, 3, D1) and (7, 3, D2) updates the
                                            // first, inserts the second, and deletes any other
                                            // stored rows for the enterprise.
                                            var existingUtilization = CarePlanTaskUtilizationFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            bool inResponse = false;
                                            foreach (var utilizaton in response.CarePlanUtilization)
                                            {
                                                inResponse = false;
                                                foreach (var existingCarePlan in existingUtilization.Where(x =>
                                                    x.AdmissionCarePlanUID == utilizaton.AdmissionCarePlanUID &&
                                                    x.TaskCodeUID == utilizaton.TaskCodeUID &&
                                                    x.EndDate == utilizaton.EndDate))
                                                {
                                                    inResponse = true;
                                                    existingCarePlan.IsUpdated = true;
                                                    existingCarePlan.ActualFrequency = utilizaton.ActualFrequency;
                                                    existingCarePlan.StartDate = utilizaton.StartDate;
                                                    database.Connection.Update(existingCarePlan);
                                                }
                                                if (!inResponse)
                                                {
                                                    utilizaton.EnterpriseUID = user.EnterpriseUID;
                                                    database.Connection.Insert(utilizaton);
                                                }
                                            }
                                            // This pass depends on the IsUpdated flags set on
                                            // these same objects in the loop above, so it has to
                                            // run after every incoming row has been processed.
                                            foreach (var existingCarePlan in existingUtilization.Where(x => !x.IsUpdated))
                                            {
                                                database.Connection.Delete(existingCarePlan);
                                            }
                                        }

                                        // resave all authorization utilization
                                        if (response.AuthorizationUtilization?.Length > 0)
                                        {
                                            // Authorization utilization is replaced wholesale:
                                            // every stored row for the enterprise is deleted and
                                            // the response rows are inserted, so any row the
                                            // response omits is gone afterwards.
                                            var existing = AuthorizationUtilizationFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            foreach (var auth in existing)
                                            {
                                                database.Connection.Delete(auth);
                                            }
                                            foreach (var auth in response.AuthorizationUtilization)
                                            {
                                                auth.EnterpriseUID = user.EnterpriseUID;
                                                database.Connection.Insert(auth);
                                            }
                                        }

                                        // save each client care plan
                                        if (response.DefaultCarePlans?.Length > 0)
                                        {
                                            // Default care plans are matched on ClientSyncID and
                                            // ServiceUID. The incoming record takes the stored Id
                                            // and is written over that row, and the break means
                                            // only the first stored match is flagged and replaced.
                                            var existing = DefaultClientCarePlanFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            bool plansInResponse = false;
                                            foreach (var defaultCarePlan in response.DefaultCarePlans)
                                            {
                                                plansInResponse = false;
                                                foreach (var existingPlan in existing.Where(x =>
                                                    x.ClientSyncID == defaultCarePlan.ClientSyncID &&
                                                    defaultCarePlan.ServiceUID == x.ServiceUID))
                                                {
                                                    plansInResponse = true;
                                                    existingPlan.IsUpdated = true;
                                                    defaultCarePlan.Id = existingPlan.Id;
                                                    defaultCarePlan.EnterpriseUID = user.EnterpriseUID;
                                                    database.Connection.Update(defaultCarePlan);
                                                    break;
                                                }
                                                if (!plansInResponse)
                                                {
                                                    defaultCarePlan.EnterpriseUID = user.EnterpriseUID;
                                                    database.Connection.Insert(defaultCarePlan);
                                                }
                                            }
                                            // remove any care plans that are not in the response and are for any clients in the response
                                            foreach (var defaultCarePlan in existing.Where(x => !x.IsUpdated))
                                            {
                                                // Unmatched stored plans are deleted only when their
                                                // client appears in response.Clients, so plans for
                                                // clients absent from this response survive, and
                                                // nothing is deleted here when the response has no
                                                // clients.
                                                if (response.Clients != null && response.Clients.Where(x => x.SyncID == defaultCarePlan.ClientSyncID).Any())
                                                    database.Connection.Delete(defaultCarePlan);
                                            }
                                        }

                                        // real care plan admissions
                                        if (response.CarePlans?.Length > 0)
                                        {
                                            // Care plans are matched on CarePlanUID and written
                                            // over the stored row using its Id; unmatched incoming
                                            // plans are inserted. This step flags IsUpdated but
                                            // never deletes, so stored plans missing from the
                                            // response are kept.
                                            var existing = CarePlanFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            bool plansInResponse = false;
                                            foreach (var defaultCarePlan in response.CarePlans)
                                            {
                                                plansInResponse = false;
                                                foreach (var existingPlan in existing.Where(x =>
                                                    x.CarePlanUID == defaultCarePlan.CarePlanUID))
                                                {
                                                    plansInResponse = true;
                                                    existingPlan.IsUpdated = true;
                                                    defaultCarePlan.EnterpriseUID = user.EnterpriseUID;
                                                    defaultCarePlan.Id = existingPlan.Id;
                                                    database.Connection.Update(defaultCarePlan);
                                                    break;
                                                }
                                                if (!plansInResponse)
                                                {
                                                    defaultCarePlan.EnterpriseUID = user.EnterpriseUID;
                                                    database.Connection.Insert(defaultCarePlan);
                                                }
                                            }
                                        }

                                        // all care plan tasks
                                        if (response.CarePlanTasks?.Length > 0)
                                        {
                                            // The stored care plans are read after the care-plan
                                            // step above, so plans inserted from this same
                                            // response are included. Incoming tasks are handled
                                            // plan by plan, so a task whose CarePlanUID matches no
                                            // stored plan is never saved.
                                            var existing = CarePlanTaskFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            var allCarePlans = CarePlanFactory.GetForEnterpriseUID(database, user.EnterpriseUID);
                                            bool taskInResponse = false;
                                            //for each stored careplan, go through the tasks to see if they were previously in the database
                                            foreach (var cp in allCarePlans)
                                            {
                                                var responseTasks = response.CarePlanTasks.Where(x => x.CarePlanUID == cp.CarePlanUID);
                                                var existingTasks = existing.Where(x => x.CarePlanUID == cp.CarePlanUID);
                                                // Within one plan, tasks match on TaskCodeUID: each
                                                // matching stored task lends its Id to the incoming
                                                // task and is flagged. Example: plan P with stored
                                                // codes {10, 11} and incoming codes {11, 12} updates
                                                // 11, inserts 12 and deletes 10.
                                                foreach (var syncedTask in responseTasks)
                                                {
                                                    syncedTask.EnterpriseUID = user.EnterpriseUID;
                                                    taskInResponse = false;
                                                    foreach (var task in existingTasks.Where(x => x.TaskCodeUID == syncedTask.TaskCodeUID))
                                                    {
                                                        taskInResponse = true;
                                                        syncedTask.Id = task.Id;
                                                        task.IsUpdated = true;
                                                        database.Connection.Update(syncedTask);
                                                    }
                                                    if (!taskInResponse)
                                                    {
                                                        database.Connection.Insert(syncedTask);
                                                    }
                                                }
                                                // delete any tasks that were not in the response
                                                foreach (var task in existingTasks.Where(x => !x.IsUpdated))
                                                {
                                                    // The deletion runs for every stored plan, so a
                                                    // stored plan that has no tasks in this response
                                                    // loses all of its stored tasks.
                                                    database.Connection.Delete(task);
                                                }
                                            }
                                        }

                                        // save each visit in the response
                                        if (response.Visits?.Length > 0)
                                        {
                                            // Incoming visits are matched by Id through
                                            // GetVisitForTransactionID. The times, descriptions,
                                            // care-plan UID and IsCDS are always copied onto the
                                            // stored visit, while the EVV, GPS and status data are
                                            // copied only when the local state allows it.
                                            foreach (var visit in response.Visits)
                                            {
                                                visit.EnterpriseUID = user.EnterpriseUID;
                                                var existingVisit = VisitFactory.GetVisitForTransactionID(database, visit.Id);
                                                if (existingVisit != null)
                                                {
                                                    existingVisit.ModifiedEndTime = visit.ModifiedEndTime;
                                                    existingVisit.ModifiedStartTime = visit.ModifiedStartTime;
                                                    existingVisit.ServiceDescription = visit.ServiceDescription;
                                                    existingVisit.StatusDescription = visit.StatusDescription;
                                                    existingVisit.AdmissionCarePlanUID = visit.AdmissionCarePlanUID;
                                                    existingVisit.IsCDS = visit.IsCDS;
                                                    // A visit cancelled locally keeps its EVV, GPS and
                                                    // status data, and a visit completed locally keeps
                                                    // them unless the server also reports Completed.
                                                    // Example: local Completed with any other server
                                                    // state changes only the six fields copied above.
                                                    if (existingVisit.EVVState != Visit.EVVStates.Cancelled)
                                                    {
                                                        if (existingVisit.EVVState != Visit.EVVStates.Completed
                                                         || visit.EVVState == Visit.EVVStates.Completed)
                                                        {
                                                            existingVisit.GPSEndLat = visit.GPSEndLat;
                                                            existingVisit.GPSEndLng = visit.GPSEndLng;
                                                            existingVisit.EVVState = visit.EVVState;
                                                            existingVisit.GPSEndPrecision = visit.GPSEndPrecision;
                                                            existingVisit.EndTimeUTC = visit.EndTimeUTC;
                                                            existingVisit.VisitEnd = visit.VisitEnd;
                                                            // Start coordinates come from the server only when
                                                            // either stored coordinate is exactly 0, so a start
                                                            // position already recorded locally is not
                                                            // overwritten.
                                                            if (existingVisit.GPSStartLat == 0 || existingVisit.GPSStartLng == 0)
                                                            {
                                                                existingVisit.GPSStartLat = visit.GPSStartLat;
                                                                existingVisit.GPSStartLng = visit.GPSStartLng;
                                                                existingVisit.GPSStartPrecision = visit.GPSStartPrecision;
                                                            }
                                                            existingVisit.VisitStatus = visit.VisitStatus;
                                                            existingVisit.WorkerName = visit.WorkerName;
                                                            existingVisit.ClientName = visit.ClientName;
                                                            existingVisit.CarePlan = visit.CarePlan;
                                                            existingVisit.StartTimeUTC = visit.StartTimeUTC;
                                                            existingVisit.VisitStart = visit.VisitStart;
                                                            if (visit.EVVState == Visit.EVVStates.Completed
                                                            && existingVisit.EVVState != Visit.EVVStates.Completed)
                                                            {
                                                                existingVisit.EVVState = Visit.EVVStates.Completed;
                                                            }

                                                            existingVisit.ModificationExplanation = visit.ModificationExplanation;
                                                        }
                                                    }
                                                    // Update runs even when the state checks skipped the
                                                    // EVV block, so the descriptive fields copied above
                                                    // are still saved.
                                                    VisitFactory.Update(database, existingVisit);
                                                }
                                                else
                                                {
                                                    //add task codes
                                                    if (visit.AdmissionCarePlanUID > 0)
                                                    {
                                                        var carePlan = AdmissionCarePlanFactory.GetForAdmissionCarePlanUID(visit.AdmissionCarePlanUID, user.EnterpriseUID);
                                                        if (carePlan != null)
                                                            visit.InitializeTaskCodes(carePlan);
                                                    }
                                                    VisitFactory.Insert(database, visit);
                                                }
                                            }
                                        }

                                        // save each visit detail
                                        if (response.VisitDetails?.Length > 0)
                                        {
                                            VisitDetail existingVisitDetail = null;
                                            foreach (var detail in response.VisitDetails)
                                            {
                                                // Details are matched on ServiceTransactionDetailUID
                                                // within the user's enterprise. A match keeps its
                                                // own Id and EnterpriseUID and the incoming detail
                                                // replaces the rest of the row; a new detail is
                                                // stamped with the user's enterprise.
                                                existingVisitDetail = VisitDetailFactory.GetForServiceTransactionDetailUID(database, user.EnterpriseUID, detail.ServiceTransactionDetailUID);
                                                if (existingVisitDetail != null)
                                                {
                                                    detail.Id = existingVisitDetail.Id;
                                                    detail.EnterpriseUID = existingVisitDetail.EnterpriseUID;
                                                    database.Connection.Update(detail);
                                                }
                                                else
                                                {
                                                    detail.EnterpriseUID = user.EnterpriseUID;
                                                    database.Connection.Insert(detail);
                                                }
                                            }
                                        }

                                        // save each schedule item in the response
                                        if (response.Schedule?.Length > 0)
                                        {
                                            bool doSchedClear = false;
                                            // Schedule rows older than a month are purged before
                                            // the comparison, so the window query below runs
                                            // against the trimmed table.
                                            ScheduleItemFactory.DeleteOlderThanOneMonth(database);
                                            // get the existing
                                            var existingScheds = ScheduleItemFactory.GetWorkerSchedule(database, workerUID, user.EnterpriseUID, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30));
                                            // go through the existing and see if they are still assigned to the worker
                                            bool wasInResponse = false;
                                            // Stored items from yesterday through 30 days ahead
                                            // that are missing from the response, compared by
                                            // ScheduleItemUID, are deleted unless they are already
                                            // Started or Completed. Items outside that window are
                                            // not compared. Example: with today D, a stored item
                                            // on D+40 that is absent from the response is kept.
                                            foreach (var oldSchedule in existingScheds)
                                            {
                                                wasInResponse = false;
                                                foreach (var sched in response.Schedule)
                                                {
                                                    if (sched.ScheduleItemUID == oldSchedule.ScheduleItemUID)
                                                    {
                                                        wasInResponse = true;
                                                        break;
                                                    }
                                                }
                                                if (!wasInResponse)
                                                {
                                                    switch (oldSchedule.ScheduleStatus)
                                                    {
                                                        case ScheduleItem.ScheduleStatuses.Started:
                                                        case ScheduleItem.ScheduleStatuses.Completed:
                                                            break;
                                                        default:
                                                            database.Connection.Delete(oldSchedule);
                                                            break;
                                                    }
                                                }
                                            }
                                            // save the new or update the existing
                                            foreach (var sched in response.Schedule)
                                            {
                                                // doSchedClear is reset for every incoming item, so
                                                // a skip decided for one item does not carry over to
                                                // the next.
                                                doSchedClear = true;
                                                sched.EnterpriseUID = user.EnterpriseUID;
                                                // The lookup here uses Id, while the removal pass
                                                // above compared ScheduleItemUID.
                                                var existingSched = ScheduleItemFactory.GetForScheduleItemID(database, sched.Id);
                                                if (existingSched != null)
                                                {
                                                    // A stored item that is Started or Completed and was
                                                    // started on this device is not rolled back when the
                                                    // server still reports Scheduled. Example: local
                                                    // Started with StartedThisDevice true and server
                                                    // Scheduled leaves the row untouched; the same case
                                                    // with StartedThisDevice false takes the server's
                                                    // values.
                                                    switch (existingSched.ScheduleStatus)
                                                    {
                                                        case ScheduleItem.ScheduleStatuses.Started:
                                                        case ScheduleItem.ScheduleStatuses.Completed:
                                                            switch (sched.ScheduleStatus)
                                                            {
                                                                case ScheduleItem.ScheduleStatuses.Scheduled:
                                                                    if (existingSched.StartedThisDevice)
                                                                    {
                                                                        doSchedClear = false;
                                                                    }
                                                                    break;
                                                            }
                                                            break;
                                                    }

                                                    // Only the listed fields are copied onto the stored
                                                    // item, so its Id, StartedThisDevice and any other
                                                    // unlisted fields keep their local values.
                                                    if (doSchedClear)
                                                    {
                                                        existingSched.StartDate = sched.StartDate;
                                                        existingSched.EndDate = sched.EndDate;
                                                        existingSched.Duration = sched.Duration;
                                                        existingSched.ScheduleStatus = sched.ScheduleStatus;
                                                        existingSched.WorkerUID = sched.WorkerUID;
                                                        existingSched.WorkerName = sched.WorkerName;
                                                        existingSched.ClientName = sched.ClientName;
                                                        existingSched.AdmissionUID = sched.AdmissionUID;
                                                        existingSched.CareGiverNotes = sched.CareGiverNotes;
                                                        existingSched.ClientUID = sched.ClientUID;
                                                        existingSched.AdmissionCarePlanUID = sched.AdmissionCarePlanUID;
                                                        existingSched.Notes = sched.Notes;
                                                        existingSched.CarePlanDescription = sched.CarePlanDescription;
                                                        existingSched.ScheduleGroupAdmissionsJson = sched.ScheduleGroupAdmissionsJson;
                                                        database.Connection.Update(existingSched);
                                                    }
                                                }
                                                else
                                                {
                                                    database.Connection.Insert(sched);
                                                }
                                            }
                                        }

                                        // save the employment
                                        if (response.Employment?.Length > 0)
                                        {
                                            // Employment records are upserted by Id and stamped
                                            // with the user's EnterpriseUID, with no deletion of
                                            // stored records missing from the response.
                                            foreach (var employment in response.Employment)
                                            {
                                                employment.EnterpriseUID = user.EnterpriseUID;
                                                var existing = EmploymentFactory.GetForID(database, employment.Id);
                                                if (existing != null)
                                                {
                                                    database.Connection.Update(employment);
                                                }
                                                else
                                                {
                                                    database.Connection.Insert(employment);
                                                }
                                            }
                                        }

                                        // always save the assignment workweek data
                                        if (response.WorkWeekConfiguration?.Length > 0)
                                        {
                                            // get the existing workweeks for the worker
                                            var existingWorkWeeks = WorkerPayrollWorkWeekFactory.GetForWorker(database, user.EnterpriseUID, workerUID);
                                            // process the updates and new items
                                            foreach (var workWeek in response.WorkWeekConfiguration)
                                            {
                                                // Stored work weeks for this worker are matched on
                                                // ClientUID and IsCDS, and only the first match is
                                                // used. A match takes the timing, hour limits and
                                                // WorkerType and is flagged; stored rows left
                                                // unflagged after the loop are deleted.
                                                workWeek.EnterpriseUID = user.EnterpriseUID;
                                                var existing = existingWorkWeeks.Where(x => x.ClientUID == workWeek.ClientUID && x.IsCDS == workWeek.IsCDS).FirstOrDefault();
                                                if (existing != null)
                                                {
                                                    existing.WorkWeekStartTime = workWeek.WorkWeekStartTime;
                                                    existing.WorkWeekStartDay = workWeek.WorkWeekStartDay;
                                                    existing.MaximumHoursPerWeek = workWeek.MaximumHoursPerWeek;
                                                    existing.MaximumHoursPerDay = workWeek.MaximumHoursPerDay;
                                                    existing.WorkerType = workWeek.WorkerType;
                                                    existing.IsUpdated = true;
                                                    database.Connection.Update(existing);

                                                }
                                                else
                                                {
                                                    // Incoming rows are matched on ClientUID and IsCDS
                                                    // rather than Id, so an unmatched one gets a fresh
                                                    // Guid Id here before insert.
                                                    workWeek.Id = System.Guid.NewGuid();
                                                    database.Connection.Insert(workWeek);
                                                }
                                            }
                                            // delete the remaining old items
                                            foreach (var workWeek in existingWorkWeeks.Where(x => !x.IsUpdated))
                                            {
                                                database.Connection.Delete(workWeek);
                                            }


                                        }


                                        // update all visits to the new sync version
                                        if (request.Visits?.Length > 0)
                                        {
                                            // now that the data has been sent to the server update the sync versions
                                            foreach (var visit in request.Visits)
                                            {
                                                // After all server data has been merged, each sent
                                                // visit has SyncVersion set to CurrentVersion again
                                                // and is written on its own.
                                                visit.SyncVersion = visit.CurrentVersion;
                                                database.Connection.Update(visit);
                                            }
                                        }

                                        // every sync should have a user UID
                                        if (user != null)
                                        {
                                            // The user row is re-read by SyncID so the timestamps
                                            // land on the stored record; LastSyncTimeUTC is what
                                            // the next request sends as its LastSyncTimeUTC.
                                            user = UserFactory.GetForSyncID(database, user.SyncID);
                                            user.LastSyncTime = DateTime.Now;
                                            user.LastSyncTimeUTC = DateTime.UtcNow.Ticks;
                                            database.Connection.Update(user);
                                        }

                                        // save methods
                                        if (response.CarePlanInterventionScoringMethods?.Any() == true)
                                        {
                                            // Scoring methods are saved only when the response has
                                            // at least one, through SaveAll, which is called
                                            // without the database argument.
                                            CarePlanInterventionScoringMethodFactory.SaveAll(response.CarePlanInterventionScoringMethods);
                                        }
                                    }
                                    else
                                    {
                                        // A null response or a non-Success status is only recorded
                                        // as an error event: nothing from the response is applied
                                        // and the result is false even when visits were sent.
                                        ExceptionHandler.TrackErrorEvent("ServerSyncSerivce.RunSync", "Message", "response is null or error");
                                        retval = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionHandler.TrackError(ex);
                                    retval = false;
                                }
                            }
                        }
                        // "Sync Completed" is tracked whenever a device record exists and no
                        // exception reached the outer catch, whether the exchange succeeded,
                        // failed or was skipped.
                        analyticsService.TrackEvent("Sync Completed", new Dictionary<string, string> { { "Time", DateTime.Now.ToString() } }, true);
                    }
                    try
                    {
                        // Month-old visits, schedule items and visit details are purged after
                        // every attempt that reaches this point, including ones with no device
                        // record or no valid token. A failure here is logged without changing the
                        // result.
                        VisitFactory.DeleteOlderThanOneMonth(database);
                        ScheduleItemFactory.DeleteOlderThanOneMonth(database);
                        VisitDetailFactory.DeleteOlderThanOneMonth(database);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.TrackError(ex);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner exchange, such as an unresolved
                    // build-number service or an unparsable build number; these skip both the
                    // "Sync Completed" event and the cleanup.
                    ExceptionHandler.TrackError(ex);
                }
                finally
                {
                    // Runs after success, failure and caught errors alike, so listeners to
                    // ServerSyncCompletedMessage hear once about every attempt that got past the
                    // cancellation check.
                    Definitions.IsSyncing = false;
                    var message = new ServerSyncCompletedMessage();
                    WeakReferenceMessenger.Default.Send(message);
                }
            });
            // retval is read only after the awaited task has finished, so it reflects the visits
            // flag and any reset made inside the task.
            return retval;
        }

        /// <summary>
        /// Starts RunSync only when at least one user is stored, turning the enum array into ints;
        /// null or empty becomes an empty array, which RunSync treats as a full sync. The task is
        /// not awaited, so this method returns before the sync finishes. With disconnect set, the
        /// database is disposed after RunSync completes, or at once when no users exist.
        /// </summary>
        public static bool RunSyncNow(int userUID, Guid userID, SyncObjectTypes[] objectTypes, IHttpClient httpClient, IDatabaseConnection database, IAnalyticsService analyticsService, bool disconnect = false)
        {
            bool retval = false;
            bool valid = UserFactory.HasUsers(database);
            if (valid)
            {
                // A default CancellationToken can never be cancelled, so the check at the start of
                // RunSync always passes.
                var token = new CancellationToken();
                List<int> types = new List<int>();
                if (objectTypes != null && objectTypes.Length > 0)
                {
                    foreach (var type in objectTypes)
                    {
                        types.Add((int)type);
                    }
                }
                // ContinueWith runs whether RunSync completed, faulted or was cancelled, so with
                // disconnect set the database is disposed in every case.
                var response = RunSync(token, userID, types.ToArray(), httpClient, database, analyticsService).ContinueWith(y =>
                {
                    if (disconnect)
                    {
                        database.Dispose();
                    }
                });
            }
            else if (disconnect)
            {
                database.Dispose();
            }
            return retval;
        }
        /// <summary>
        /// Queues the same type conversion and RunSync call on the thread pool, with no stored-user
        /// check and no disposal. The empty continuation inspects nothing, so the caller gets no
        /// result and learns of completion only through ServerSyncCompletedMessage.
        /// </summary>
        public static void ScheduleSync(int userUID, Guid userID, SyncObjectTypes[] objectTypes, IHttpClient httpClient, IDatabaseConnection database, IAnalyticsService analyticsService)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                var token = new CancellationToken();
                List<int> types = new List<int>();
                if (objectTypes != null && objectTypes.Length > 0)
                {
                    foreach (var type in objectTypes)
                    {
                        types.Add((int)type);
                    }
                }
                var response = RunSync(token, userID, types.ToArray(), httpClient, database, analyticsService).ContinueWith(y =>
                {

                });
            });
        }

        /// <summary>
        /// Posts a name search tied to this device and returns the server's list. The result stays
        /// empty when there is no device, no user sync ID, no valid token, a null or empty reply,
        /// or any exception. Failures from the POST itself are swallowed without tracking, while
        /// errors before it are tracked.
        /// </summary>
        public static async Task<List<ClientAdmission>> SearchClients(string name, Guid userSyncID, IDatabaseConnection database, IHttpClient httpClient)
        {
            List<ClientAdmission> retval = new List<ClientAdmission>();
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        var user = InitializeHttpClientToken(database, userSyncID, httpClient);

                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                ClientSearchModel model = new ClientSearchModel
                                {
                                    Name = name,
                                    DeviceUUID = device.DeviceUUID,
                                };

                                try
                                {
                                    var response = await httpClient.PostData<List<ClientAdmission>>("MobileConfiguration/SearchClients", model);
                                    if (response != null && response?.Count > 0)
                                    {
                                        retval = response;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return retval;
        }
        /// <summary>
        /// Fetches one client's data in a ServerSyncResponse without writing anything locally. Any
        /// skipped or failed path returns null, while a non-null reply is returned even when it is
        /// empty.
        /// </summary>
        public static async Task<ServerSyncResponse> GetClientInformation(int clientUID, int admissionUID, Guid userSyncID, IDatabaseConnection database, IHttpClient httpClient)
        {
            ServerSyncResponse retval = null;
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        var user = InitializeHttpClientToken(database, userSyncID, httpClient);

                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                ClientSearchModel model = new ClientSearchModel
                                {
                                    ClientUID = clientUID,
                                    AdmissionUID = admissionUID,
                                    DeviceUUID = device.DeviceUUID,
                                };

                                try
                                {
                                    var response = await httpClient.PostData<ServerSyncResponse>("MobileConfiguration/Client", model);
                                    if (response != null)
                                    {
                                        retval = response;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return retval;
        }
        /// <summary>
        /// Follows the same path as SearchClients but sends the client and admission UIDs, and
        /// returns an empty list on any skipped or failed path.
        /// </summary>
        public static async Task<List<AdmissionCarePlan>> SearchCarePlans(int clientUID, int admissionUID, Guid userSyncID, IDatabaseConnection database, IHttpClient httpClient)
        {
            List<AdmissionCarePlan> retval = new List<AdmissionCarePlan>();
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        var user = InitializeHttpClientToken(database, userSyncID, httpClient);

                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                AdmissionCarePlanSearchModel model = new AdmissionCarePlanSearchModel
                                {
                                    ClientUID = clientUID,
                                    AdmissionUID = admissionUID,
                                    DeviceUUID = device.DeviceUUID,
                                };

                                try
                                {
                                    var response = await httpClient.PostData<List<AdmissionCarePlan>>("MobileConfiguration/SearchCarePlans", model);
                                    if (response != null && response?.Count > 0)
                                    {
                                        retval = response;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return retval;
        }

        /// <summary>
        /// Starts from a new AvailalbeShiftsModel, so callers receive that empty instance rather
        /// than null when the request is skipped, fails or the reply is null.
        /// </summary>
        public static async Task<AvailalbeShiftsModel> SearchAvailableShifts(Guid userSyncID, IDatabaseConnection database, IHttpClient httpClient)
        {
            AvailalbeShiftsModel model = new AvailalbeShiftsModel();
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        var user = InitializeHttpClientToken(database, userSyncID, httpClient);

                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                ScheduleSearchParameters param = new ScheduleSearchParameters
                                {
                                    DeviceUUID = device.DeviceUUID,
                                };

                                try
                                {
                                    var response = await httpClient.PostData<AvailalbeShiftsModel>("MobileConfiguration/SearchAvailableShifts", param);
                                    if (response != null)
                                    {
                                        model = response;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return model;
        }

        /// <summary>
        /// Starts from a new AssignShiftResponse, which skipped or failed calls return. On a
        /// completed POST, whatever PostData returns replaces it without a null check.
        /// </summary>
        public static async Task<AssignShiftResponse> AssignVisit(Guid userSyncID, Guid id, int admissionUID, DateTime startDate, int admissionCarePlanUID, long scheduleItemUID, IDatabaseConnection database, IHttpClient httpClient)
        {
            AssignShiftResponse response = new AssignShiftResponse();
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        var user = InitializeHttpClientToken(database, userSyncID, httpClient);
                        var workerUID = user.WorkerUID;
                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                AssignShiftRequest model = new AssignShiftRequest
                                {
                                    DeviceUUID = device.DeviceUUID,
                                    ID = id,
                                    AdmissionUID = admissionUID,
                                    StartDate = startDate,
                                    AdmissionCarePlanUID = admissionCarePlanUID,
                                    ScheduleItemUID = scheduleItemUID,
                                };

                                try
                                {
                                    response = await httpClient.PostData<AssignShiftResponse>("MobileConfiguration/AssignShift", model);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return response;
        }

        /// <summary>
        /// Asks the server to add a temporary case assignment for a client on behalf of the
        /// resolved user. As with AssignVisit, skipped or failed calls return the default response
        /// instance, and a completed POST returns PostData's value unchecked.
        /// </summary>
        public static async Task<TemporaryCaseAssignmentResponse> AddTemporaryCaseAssignment(Guid userSyncID, Guid id, int clientUID, int workerUID, IDatabaseConnection database, IHttpClient httpClient)
        {
            TemporaryCaseAssignmentResponse response = new TemporaryCaseAssignmentResponse();
            await Task.Run(async () =>
            {
                try
                {
                    var appVersionBuild = Locator.Current.GetService<IAppVersionAndBuild>();
                    string appBuild = appVersionBuild.GetBuildNumber();
                    User user = null;

                    DeviceInformation device = DeviceInformationFactory.GetDeviceInformation(database);
                    if (device != null)
                    {
                        user = InitializeHttpClientToken(database, userSyncID, httpClient);

                        // The workerUID argument is overwritten with the resolved user's
                        // WorkerUID, so the request always carries the worker from the local
                        // database, or the placeholder's value when no User row exists.
                        workerUID = user.WorkerUID;
                        // request data from the server
                        if (userSyncID != Guid.Empty)
                        {
                            if (httpClient.IsValidToken)
                            {
                                TemporaryCaseAssignmentRequest model = new TemporaryCaseAssignmentRequest
                                {
                                    DeviceUUID = device.DeviceUUID,
                                    ClientUID = clientUID,
                                    WorkerUID = workerUID,
                                };

                                try
                                {
                                    response = await httpClient.PostData<TemporaryCaseAssignmentResponse>("MobileConfiguration/AddTemporaryCaseAssignment", model);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            });
            return response;
        }

        /// <summary>
        /// Posts the portal-token model using the token chosen for the stored current user, since
        /// InitializeHttpClientToken is called with Guid.Empty and its returned user is ignored.
        /// Returns an empty MobilePortalToken when offline, when no valid token was set, or when
        /// anything fails.
        /// </summary>
        public static async Task<MobilePortalToken> GetMobilePortalToken(CancellationToken token, GeneratePortalTokenModel model, IDatabaseConnection database, IHttpClient httpClient, CurrentUser currentUser)
        {
            MobilePortalToken loginResults = new MobilePortalToken();
            NetworkAccess current;
            try
            {
                // If reading Connectivity.NetworkAccess throws, the catch assumes Internet so the
                // request is still attempted.
                current = Connectivity.NetworkAccess;
            }
            catch
            {
                current = NetworkAccess.Internet;
            }
            // Unknown and ConstrainedInternet count as online here, so only None and Local skip
            // the request.
            if (current == NetworkAccess.Internet || current == NetworkAccess.ConstrainedInternet || current == NetworkAccess.Unknown)
            {
                try
                {
                    InitializeHttpClientToken(database, Guid.Empty, httpClient);
                    if (httpClient.IsValidToken)
                    {
                        try
                        {
                            string resource = "MobileConfiguration/GenerateMobilePortalToken";

                            // loginResults takes whatever PostData returns, with no null check
                            // before it is returned.
                            loginResults = await httpClient.PostData<MobilePortalToken>(resource, model);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
            }

            return loginResults;
        }

        /// <summary>
        /// Thin pass-through with no token set-up, device check or exception handling, so the
        /// caller must prepare httpClient and handle failures. Example: scheduleItemUID 42 requests
        /// MobileConfiguration/GetGroupClientRescheduleOptions/42.
        /// </summary>
        public static Task<List<ScheduleItem>> GetGroupClientRescheduleOptions(long scheduleItemUID, IHttpClient httpClient)
        {
            return httpClient.GetData<List<ScheduleItem>>($"MobileConfiguration/GetGroupClientRescheduleOptions/{scheduleItemUID}");
        }

        /// <summary>
        /// Posts the model unchanged and returns the server's bool; like the GET above, it leaves
        /// token set-up and error handling to the caller.
        /// </summary>
        public static Task<bool> RescheduleGroupClient(IHttpClient httpClient, GroupClientRescheduleModel model)
        {
            return httpClient.PostData<bool>("MobileConfiguration/RescheduleGroupClient", model);
        }
    }
}
