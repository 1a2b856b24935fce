/*
 * Manages the worker's in-progress visit: starting it from raw identifiers, from a schedule item,
 * or from a client and care plan, persisting it through VisitFactory and caching it in
 * _CurrentVisit. The CurrentVisit getter drops a cached visit once it has ended or the signed-in
 * worker changes. It then reloads the worker's open visit from the database at most once, until
 * ClearCurrentVisit or a null assignment resets the flag. Every successful start inserts the visit
 * and then schedules clock-out reminder notifications from enterprise settings, the schedule end
 * and authorization hours. LookupGPSOnStart records the start location, matches it to a client
 * address and queues a visit sync. Services not passed to the constructor are resolved from
 * Splat's Locator at the point of use.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Services.Location;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services
{
    public class VisitService : IVisitService
    {
        /// <summary>
        /// Both dependencies are stored as given; every start path reads
        /// _AuthenticationService.CurrentUser without a null check, so a user must be signed in
        /// before starting a visit.
        /// </summary>
        public VisitService(IDatabaseConnection database, IAuthenticationService authenticationService)
        {
            _Database = database;
            _AuthenticationService = authenticationService;
        }

        /// <summary>
        /// Resolved from Splat's Locator on every read rather than injected, so it reflects
        /// whatever is registered at that moment.
        /// </summary>
        public ILocalNotificationManagerService LocalNotificationManagerService
        {
            get => Locator.Current.GetService<ILocalNotificationManagerService>();
        }

        /// <summary>
        /// gets current visit 
        /// </summary>
        public Visit CurrentVisit
        {
            get
            {
                if (_CurrentVisit != null)
                {
                    // A cached visit with an end time, or one belonging to a different or absent
                    // user, is discarded; clearing also resets the loaded flag so the block below
                    // queries again in the same read.
                    if (_CurrentVisit.EndTimeUTC > 0)
                        ClearCurrentVisit();
                    else if (_AuthenticationService.CurrentUser == null || _AuthenticationService.CurrentUser.WorkerUID != _CurrentVisit.WorkerUID)
                        ClearCurrentVisit();

                }

                // The loaded flag limits the database lookup to once per clear: it is set even
                // when no open visit is found, so later reads return null without querying. With
                // no signed-in user the flag stays false and the lookup is retried on the next
                // read.
                if (_CurrentVisit == null && !_CurrentVisitLoaded)
                {
                    if (_AuthenticationService.CurrentUser != null)
                    {
                        // startIfNew is false, so this only adopts an existing visit from the
                        // database, including one pending signature, and never builds a
                        // placeholder.
                        LoadCurrentVisit(_AuthenticationService.CurrentUser.WorkerUID, false, true);
                        _CurrentVisitLoaded = true;
                    }
                }
                return _CurrentVisit;
            }

            set
            {
                _CurrentVisit = value;
                // Assigning null resets the flag so the next read reloads from the database; a
                // non-null assignment suppresses that lookup.
                _CurrentVisitLoaded = value != null;
            }
        }

        private bool _CurrentVisitLoaded = false;

        private Visit? _CurrentVisit;

        /// <summary>
        /// One shared source whose token is passed to every location request made by GetLocation.
        /// </summary>
        CancellationTokenSource _CancellationToken = new CancellationTokenSource();

        IDatabaseConnection _Database;

        IAuthenticationService _AuthenticationService;

        public void ClearCurrentVisit()
        {
            _CurrentVisit = null;
            _CurrentVisitLoaded = false;
        }

        public bool SaveVisit(Visit visit)
        {
           // _CurrentVisit is assigned before the write, so it holds this visit whether or not the
           // update succeeds; failures are tracked and reported as false rather than thrown.
           _CurrentVisit = visit;

            try
            {
                VisitFactory.Update(_Database, visit);
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds and inserts a visit from raw identifiers without loading the admission, client or
        /// care plan records; the signed-in user's names are copied into the worker fields.
        /// </summary>
        public Visit StartVisit(int workerUID, int admissionUID, int clientUID, int admissionCarePlanUID, int enterpriseUID, bool isCDS, Models.Clients.CarePlanTypes carePlanType)
        {
            _CurrentVisit = new Visit();
            _CurrentVisit.ClientUID = clientUID;
            _CurrentVisit.AdmissionUID = admissionUID;
            _CurrentVisit.AdmissionCarePlanUID = admissionCarePlanUID;
            _CurrentVisit.IsCDS = isCDS;
            _CurrentVisit.EnterpriseUID = enterpriseUID;
            _CurrentVisit.CarePlanType = carePlanType;
            
            _CurrentVisit.SetStartTime();

            _CurrentVisit.EVVState = Visit.EVVStates.SelectClient;
            _CurrentVisit.InitializeWorker(workerUID, _AuthenticationService.CurrentUser.FirstName, _AuthenticationService.CurrentUser.LastName, enterpriseUID);
            VisitFactory.Insert(_Database, _CurrentVisit);

            // Runs only after _CurrentVisit is populated and inserted, because the reminder logic
            // reads its schedule item, care plan and Id.
            ScheduleClockOutReminderNotification();

            return _CurrentVisit;
        }

        /// <summary>
        /// Starts the visit for a schedule item. The visit is kept only if the item exists and a
        /// client care plan with the same CarePlanUID is active now; otherwise the cache is
        /// cleared, a message box is shown when an alert service is registered, and null is
        /// returned.
        /// </summary>
        public Visit StartVisit(Guid scheduleItemID)
        {
            var started = false;
            var si = ScheduleItemFactory.GetForScheduleItemID(this._Database, scheduleItemID);
            if (si != null)
            {
                _CurrentVisit = new Visit();
                _CurrentVisit.InitializeWorker(_AuthenticationService.CurrentUser.WorkerUID, _AuthenticationService.CurrentUser.FirstName, _AuthenticationService.CurrentUser.LastName, _AuthenticationService.CurrentUser.EnterpriseUID);
                _CurrentVisit.ClientUID = si.ClientUID;
                _CurrentVisit.AdmissionUID = si.AdmissionUID;
                _CurrentVisit.AdmissionCarePlanUID = 0;
                _CurrentVisit.CarePlan = si.CarePlanDescription;
                _CurrentVisit.ClientName = si.ClientName;
                // SelectCarePlanAndInsert replaces this Id with a new Guid before the insert;
                // ScheduleItemUID set below is left as is.
                _CurrentVisit.Id = si.Id; //link schedule item to visit
                _CurrentVisit.ScheduleItemUID = si.ScheduleItemUID;

                var client = Models.Clients.ClientFactory.GetClient(_Database, si.ClientUID, _AuthenticationService.CurrentUser.EnterpriseUID);
                // Only a client whose type is Group marks the visit as a group visit; a missing
                // client leaves IsGroup at its default.
                if (client != null && client.ClientType == Models.Clients.Client.ClientTypes.Group)
                    _CurrentVisit.IsGroup = true;

                var admission = AdmissionFactory.GetForAdmissionUID(_Database, _CurrentVisit.AdmissionUID, _CurrentVisit.EnterpriseUID);

                foreach (var cp in Models.Clients.AdmissionCarePlanFactory.GetForClient(this._Database, si.ClientUID, this._AuthenticationService.CurrentUser.EnterpriseUID, si.CarePlanUID))
                {
                    //get the care plan form thruogh the admission
                    if (cp.CarePlanUID == si.CarePlanUID)
                    {
                        // The first matching plan that is active now wins; inactive matches are
                        // skipped, so a later matching plan can still be used.
                        if (cp.IsActiveNow == false)
                            continue;

                        SelectCarePlanAndInsert(_CurrentVisit, admission, cp);
                        // The schedule item is marked Started and saved only after the visit row
                        // has been inserted.
                        si.ScheduleStatus = ScheduleItem.ScheduleStatuses.Started;
                        si.StartedThisDevice = true;
                        ScheduleItemFactory.Save(this._Database, si);
                        started = true;
                        break;
                    }
                }
            }

            if (!started)
            {
                ClearCurrentVisit();
                var alertService = Locator.Current.GetService<IAlertService>();
                if (alertService != null)
                {
                    alertService.ShowMessageBox("The care plan could not be found on this device.  Please refresh and try to start the visit again.", "Start Visit");
                }
            }
            else
            {
                ScheduleClockOutReminderNotification();
            }

            // Null after a failed start, because ClearCurrentVisit ran above.
            return _CurrentVisit;
        }

        /// <summary>
        /// Fills the care plan fields, bumps CurrentVersion, resets the state to SelectClient and
        /// inserts the visit under a fresh Id. It returns true in every case, and with a null care
        /// plan it writes nothing.
        /// </summary>
        internal bool SelectCarePlanAndInsert(Visit visit, Admission admission, AdmissionCarePlan carePlan)
        {
            var result = true;
            
            if (carePlan != null)
            {
                visit.AdmissionUID = carePlan.AdmissionUID;
                visit.SetStartTime();
                visit.AdmissionCarePlanUID = carePlan.AdmissionCarePlanUID;
                visit.IsCDS = carePlan.IsCDS;
                visit.CarePlan = carePlan.Description;
                visit.CarePlanType = carePlan.CarePlanType;

                // Admission type and task codes are set only when the admission record was found.
                if(admission != null)
                {
                    visit.AdmissionType = admission.AdmissionType;
                    visit.InitializeTaskCodes(carePlan);
                }

                visit.CurrentVersion++;

                visit.EVVState = Visit.EVVStates.SelectClient;

                //this will create a NEW visit in the DB if they different care plan from the schedule ites.
                visit.Id = Guid.NewGuid();
                VisitFactory.Insert(_Database, visit);
            }

            return result;
        }

        /// <summary>
        /// Starts a visit from an already loaded client and care plan, also copying CarePlanUID and
        /// client details; the enterprise comes from the client rather than the current user.
        /// </summary>
        public Visit StartVisit(int workerUID, Client client, ICarePlan admissionCarePlan)
        {
            _CurrentVisit = new Visit();
            _CurrentVisit.ClientUID = client.ClientUID;
            _CurrentVisit.AdmissionUID = admissionCarePlan.AdmissionUID;
            _CurrentVisit.AdmissionCarePlanUID = admissionCarePlan.AdmissionCarePlanUID;
            _CurrentVisit.CarePlanUID = admissionCarePlan.CarePlanUID;
            _CurrentVisit.IsCDS = admissionCarePlan.IsCDS;
            _CurrentVisit.CarePlan = admissionCarePlan.Description;
            _CurrentVisit.CarePlanType = admissionCarePlan.CarePlanType;
            _CurrentVisit.EnterpriseUID = client.EnterpriseUID;

            _CurrentVisit.SetStartTime();

            _CurrentVisit.EVVState = Visit.EVVStates.SelectClient;
            _CurrentVisit.InitializeWorker(workerUID, _AuthenticationService.CurrentUser.FirstName, _AuthenticationService.CurrentUser.LastName, client.EnterpriseUID);
            _CurrentVisit.InitializeClient(client);

            // Task codes come from the supplied care plan, but only when its admission exists in
            // the local database.
            var admission = AdmissionFactory.GetForAdmissionUID(_Database, admissionCarePlan.AdmissionUID, client.EnterpriseUID);
            if (admission != null)
            {
                _CurrentVisit.AdmissionType = admission.AdmissionType;
                _CurrentVisit.InitializeTaskCodes(admissionCarePlan);
            }

            _CurrentVisit.CurrentVersion++; //authorization changed, new version of the visit.

            VisitFactory.Insert(_Database, _CurrentVisit);

            ScheduleClockOutReminderNotification();

            return _CurrentVisit;
        }


        /// <summary>
        /// Skips null visits and visits without a positive AdmissionUID, so no database lookup is
        /// made for them.
        /// </summary>
        public void SetTaskCodes(Visit visit)
        {
            if (visit != null && visit.AdmissionUID > 0)
            {
                var admission = AdmissionFactory.GetForAdmissionUID(_Database, visit.AdmissionUID, visit.EnterpriseUID);
                SetTaskCodes(visit, admission);
            }
        }

        /// <summary>
        /// Uses the first care plan on the admission whose AdmissionCarePlanUID matches the
        /// visit's; with no admission or no match, the visit is left unchanged.
        /// </summary>
        static public void SetTaskCodes(Visit visit, Admission? admission)
        {
            if (admission != null)
            {
                foreach (var cp in admission.CarePlansDB)
                {
                    if (cp.AdmissionCarePlanUID == visit.AdmissionCarePlanUID)
                    {
                        visit.InitializeTaskCodes(cp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adopts the worker's open visit from the database for the current user's enterprise. It
        /// builds an unsaved placeholder only when none exists, startIfNew is true and workerUID is
        /// positive; that placeholder is in the Loading state, with the worker name formatted as
        /// "LastName, FirstName".
        /// </summary>
        private void LoadCurrentVisit(int workerUID, bool startIfNew = false, bool includePendingSignature = false)
        {
            var visit = VisitFactory.GetCurrentVisit(_Database, workerUID, _AuthenticationService.CurrentUser.EnterpriseUID, includePendingSignature);
            if (visit != null)
            {
                _CurrentVisit = visit;
            }
            else
            {
                if(workerUID > 0 & startIfNew)
                {
                    _CurrentVisit = new Visit();
                    _CurrentVisit.WorkerUID = workerUID;
                    _CurrentVisit.WorkerName = _AuthenticationService.CurrentUser.LastName + ", " + _AuthenticationService.CurrentUser.FirstName;
                    _CurrentVisit.EVVState = Visit.EVVStates.Loading;
                }
            }
        }

        /// <summary>
        /// Wraps the main-thread location request in a task completion source;
        /// RunContinuationsAsynchronously keeps awaiting code from resuming inline inside the
        /// main-thread callback that sets the result.
        /// </summary>
        public Task<GeoCoords> GetLocation(int clientUID, int enterpriseUID, int maxDistance)
        {
            var locationService = Locator.Current.GetService<ILocationService>();
            TaskCompletionSource<GeoCoords> locationTaskCompletionSource = new TaskCompletionSource<GeoCoords>(TaskCreationOptions.RunContinuationsAsynchronously);

            GeoCoords coordinates;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                coordinates = await locationService.GetGeoCoordinatesAsync(false, clientUID, enterpriseUID, maxDistance, _CancellationToken.Token);
                locationTaskCompletionSource.SetResult(coordinates);
            });

            return locationTaskCompletionSource.Task;
        }

        public async Task LookupGPSOnStart(Visit visit)
        {
            // The visit is marked Started and saved before the location is requested, so the state
            // change is stored even if the GPS lookup fails or is slow.
            visit.EVVState = Visit.EVVStates.Started;
            VisitFactory.Update(_Database, visit);

            var httpClient = Locator.Current.GetService<IHttpClient>();
            var analytics = Locator.Current.GetService<IAnalyticsService>();

            try
            {
                try
                {
                    var client = ClientFactory.GetClient(_Database, visit.ClientUID, visit.EnterpriseUID);
                    var mobileOptions = MobileSupportFactory.GetForEnterprise(this._Database, visit.EnterpriseUID);

                    // The allowed distance is the client's own override in feet when set,
                    // otherwise the enterprise GPSMaxRange. ConfigureAwait(false) means the code
                    // after this await, including the database updates, need not run on the
                    // calling thread.
                    var location = await GetLocation(
                                            visit.ClientUID,
                                            visit.EnterpriseUID,
                                            client?.OverrideGPSMaxRangeFeet ?? mobileOptions.GPSMaxRange
                                            ).ConfigureAwait(false);

                    if (location != null)
                    {
                        visit.GPSStartLat = location.Latitude;
                        visit.GPSStartLng = location.Longitude;
                        visit.GPSStartTime = location.Timestamp.Ticks;
                        // GPSStartPrecision holds the reported accuracy or a negative value
                        // marking the outcome: -4 when no accuracy was reported, -5 for no
                        // location, and -6 when any step in this block threw, even after
                        // coordinates were stored.
                        if (location.Accuracy.HasValue)
                            visit.GPSStartPrecision = location.Accuracy.Value;
                        else
                            visit.GPSStartPrecision = -4.0;

                        // client! is passed even when no client was found; LookupAddress then
                        // returns null and StartAddressID keeps its value.
                        ClientAddress? address = await this.LookupAddress(client!, location);
                        if (address != null)
                            visit.StartAddressID = address.Id;
                    }
                    else
                    {
                        System.Console.WriteLine("Location Is Not Valid");
                        visit.GPSStartPrecision = -5.0;
                    }

                }
                catch (Exception ex)
                {

                    visit.GPSStartPrecision = -6.0;
                    ExceptionHandler.TrackError(ex);
                }


                // Saves whatever GPS fields were set, including failure markers, then queues a
                // sync of visits for the current user; failures at this level go to analytics
                // instead of ExceptionHandler.
                VisitFactory.Update(_Database, visit);

                // schedule a DB sync to send the visit
                ServerSyncService.ScheduleSync(this._AuthenticationService.CurrentUser.UserUID, this._AuthenticationService.CurrentUser.SyncID, [SyncObjectTypes.Visits], httpClient, this._Database, analytics);
            }
            catch (Exception ex)
            {
                analytics.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns the first address, in GetAddresses order, that has coordinates within range of
        /// the given point, not necessarily the nearest. For example, with a 1000 ft range,
        /// addresses at 900 ft and then 100 ft yield the first. Returns null for a null client, no
        /// addresses, or none in range.
        /// </summary>
        public async Task<ClientAddress?> LookupAddress(Client client, GeoCoords coordinates)
        {
            var mobileOptions = MobileSupportFactory.GetForEnterprise(this._Database, client?.EnterpriseUID ?? 0);

            ClientAddress? returnAddr = null;
            if (client != null)
            {
                var closestDistance = long.MaxValue;
                long currentDist = -1;
                // Address loading runs on the thread pool rather than on the calling thread.
                var addrs = await Task.Run(() =>
                {
                    return client.GetAddresses(_Database);
                });

                foreach (var addr in addrs)
                {
                    if (addr.HasGeoLocation)
                    {
                        currentDist = Common.LocationHelper.GetDistanceInFeet(new Microsoft.Maui.Devices.Sensors.Location(Convert.ToDouble(addr.Latitude), Convert.ToDouble(addr.Longitude)), new Microsoft.Maui.Devices.Sensors.Location(coordinates.Latitude, coordinates.Longitude));

                        if (currentDist < closestDistance)
                            closestDistance = currentDist;
                    }

                    // Tested on every pass. The running minimum only drops when the current
                    // address has coordinates, so the first time it falls within range is at that
                    // address.
                    if (closestDistance <= (client?.OverrideGPSMaxRangeFeet ?? mobileOptions.GPSMaxRange))
                    {
                        returnAddr = addr;
                        break;
                    }
                }

            }

            return returnAddr;
        }

        public bool IsCurrentVisit(Guid visitID)
        {
            // Reads the field directly, so unlike the CurrentVisit getter it never clears or
            // reloads the cached visit.
            return _CurrentVisit != null && _CurrentVisit.Id == visitID;
        }

        /// <summary>
        /// Picks the earlier of the schedule end and the time the lowest remaining authorized or
        /// worked hours run out, then schedules one notification per configured minute offset from
        /// it. Any exception is swallowed, so a failure here leaves the visit started without
        /// reminders.
        /// </summary>
        private void ScheduleClockOutReminderNotification()
        {
            try
            {
                var mobileSupport = MobileSupportFactory.GetForEnterprise(this._Database, _AuthenticationService.CurrentUser.EnterpriseUID);
                // Nothing is scheduled unless the enterprise settings exist and list at least one
                // reminder offset.
                if (mobileSupport == null || mobileSupport.ClockOutReminderNotificationTimes?.Any() != true)
                    return;

                var scheduleItem = _CurrentVisit.GetScheduleItem();
                // With no scheduled end, the cutoff is eight hours from now; it only filters the
                // hours-based candidate below and is never itself a reminder target.
                var visitEndTime = scheduleItem?.EndDate ?? DateTime.Now.AddHours(8);
                var notificationDateTimes = new List<(string, DateTime, string)>();

                if(scheduleItem != null)
                {
                    if(scheduleItem.EndDate != null)
                    {
                        // visitEndTime equals EndDate here, so the schedule end is added whenever
                        // it exists.
                        if (scheduleItem.EndDate <= visitEndTime)
                            notificationDateTimes.Add(("schedule", scheduleItem.EndDate.Value, null));
                    }
                }

                if(_CurrentVisit.AdmissionCarePlan != null)
                {
                    var hours = AuthorizationUtilizationHelper.CalculateAuthorizationUtialization(this._Database, mobileSupport, this._AuthenticationService.CurrentUser, new ICarePlan[] { _CurrentVisit.AdmissionCarePlan })
                                    .FirstOrDefault().GetLowestHoursInformation(true);

                    if (hours != null && hours.Hours > 0)
                    {
                        var maxHoursTime = DateTime.Now.AddHours((double)hours.Hours);
                        // Hours that run out only after the cutoff are ignored.
                        if (maxHoursTime < visitEndTime)
                        {
                            // Daily and weekly worked limits map to type "hours", weekly and
                            // monthly authorization limits to "auth", and the third field names
                            // the period. The time is truncated to the whole minute, so
                            // 10:15:42.350 plus 2.5 hours gives 12:45:00.
                            notificationDateTimes.Add(
                                (hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.DayWorked ? "hours" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.WeekWorked ? "hours" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.WeekAuth ? "auth" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.MonthAuth ? "auth" : "",
                                    maxHoursTime.AddMicroseconds((double)-maxHoursTime.Microsecond).AddMilliseconds(-maxHoursTime.Millisecond).AddSeconds(-maxHoursTime.Second),
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.DayWorked ? "day" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.WeekWorked ? "week" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.WeekAuth ? "week" :
                                    hours.LowestHoursType == AuthorizationCheckStatus.LowestHours.MonthAuth ? "month" : ""
                                    ));
                        }
                    }
                }

                // The earliest candidate decides the reminder type, time and period.
                if(notificationDateTimes.Any())
                {
                    (var type, var maxEndTime, var limit) = notificationDateTimes.OrderBy(m => m.Item2).First();

                    foreach (var ts in mobileSupport.ClockOutReminderNotificationTimes)
                    {
                        // Offsets are minutes relative to that time. With an end of 12:45 and
                        // offsets -15, 0 and 15, reminders fall at 12:30 ("soon"), 12:45 ("now")
                        // and 13:00 ("overdue"); times already past are skipped, so at 12:40 only
                        // the last two are scheduled.
                        var remindTime = maxEndTime.AddMinutes(ts);
                        if (remindTime > System.DateTime.Now)
                        {
                            // The message wording follows the type and whether the offset is
                            // before or after the end, and an unrecognized type yields an empty
                            // message; each notification is keyed to the current visit's Id.
                            this.LocalNotificationManagerService.ScheduleNotificationForVisit(
                                "Clock out " + (ts < 0 ? "soon" : ts == 0 ? "now" : "overdue"),
                                type == "schedule" ? (ts > 0 ? $"This visit was scheduled to end at {maxEndTime.ToString("h:mm tt")}." : $"This visit is scheduled to end at {maxEndTime.ToString("h:mm tt")}.") :
                                type == "auth" ? (ts < 0 ? $"The client will reach maximum authorized hours for the {limit} at {maxEndTime.ToString("h:mm tt")}." : $"The client has reached maximum authorized hours for the {limit}.") :
                                type == "hours" ? (ts < 0 ? $"You will reach your maximum hours for the {limit} at {maxEndTime.ToString("h:mm tt")}." : $"You have reached your maximum allowed hours for the {limit}.") :
                                "",
                                remindTime,
                                _CurrentVisit.Id
                                );
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
