/*
 * Builds the worker's list of scheduled visits and only allows a visit to start once a GPS
 * geofence check has run. Initialize loads the enterprise settings and then calls LoadData, which
 * reads the current visit and the schedule items from the local database and queues
 * CalculateGeofence on the dispatcher. The geofence pass takes one location reading and measures
 * each in-window scheduled item against its client's addresses, setting its distance text and
 * IsInRange. _GPSCompleted is set when that pass finishes, or when no location is available but
 * clock-in outside the fence is allowed. StartScheduledVisit and ShowStart refuse until then, and
 * CalculateGeofenceBackground reruns the check only after that point.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services;
using Splat;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Common.Messages;
using CommunityToolkit.Mvvm.Messaging;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services.Location;

namespace IxnoTo.EltaNix.ViewModels.Schedules
{
    public class ScheduleListViewModel : BaseViewModel
    {


        /// <summary>
        /// Loaded in Initialize and null until then; StartScheduledVisit refuses to start a visit
        /// while it is null.
        /// </summary>
        private MobileSupport _Enterprise;
        /// <summary>
        /// Copied onto every schedule item in LoadData.
        /// </summary>
        private decimal _ScheduleWindow;
        /// <summary>
        /// Set to true once a geofence pass completes, or when location is unavailable and clock-in
        /// outside the fence is allowed. Nothing in this class sets it back to false.
        /// </summary>
        private bool _GPSCompleted;
        private ObservableCollection<ScheduleItem>? _ScheduleItems = null;
        /// <summary>
        /// A visit with a non-empty Id blocks starting another one.
        /// </summary>
        private Visit _CurrentVisit;

        /*
         * Variables
         */
        public ICommand StartScheduleCommand { get; set; }
        public string ProcessingStatus { get; set; } = "Processing...";
        public bool IsRunning { get; set; }
        public bool IsIdle
        {
            get { return !IsRunning; }
        }
        /// <summary>
        /// A shared token passed to every location request made by GetLocation.
        /// </summary>
        private CancellationTokenSource _CancellationToken = new CancellationTokenSource();

        /*
         * Constructor
         */
        public ScheduleListViewModel() : base()
        {
            StartScheduleCommand = new RelayCommand<Guid>(StartScheduledVisit);
            _ScheduleItems = new ObservableCollection<ScheduleItem>();

            // The view model starts in the busy state, so the list shows progress until the first
            // geofence pass calls SetRunning(false).
            IsRunning = true;
        }

        public bool ShowStart(ScheduleItem i)
        {
            // A Start option is offered only after the GPS pass is done and the item itself allows
            // starting.
            return _GPSCompleted && i.CanStart;
        }

        public ObservableCollection<ScheduleItem> ScheduleItems
        {
            get
            {
                return _ScheduleItems;
            }
        }

        public bool NotHasVisits
        {
            // The collection is created in the constructor and only ever replaced with a new
            // non-null one, so it is never null here.
            get { return _ScheduleItems.Count == 0; }
        }


        public async Task<bool> Initialize()
        {
            // The enterprise settings are loaded first, so StartScheduledVisit and the geofence
            // pass can read them.
            int enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;
            _Enterprise = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);

            return await LoadData();
        }



        private async Task<bool> LoadData()
        {
            try
            {
                if (AuthenticationService.CurrentUser != null)
                {
                    _CurrentVisit = VisitFactory.GetCurrentVisit(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID, false);
                    User user = await Task.Run(() => { return UserFactory.GetForSyncID(Database, AuthenticationService.CurrentUser.SyncID); });
                    MobileSupport enterprise = MobileSupportFactory.GetForEnterprise(Database, user.EnterpriseUID);
                    // Without enterprise settings, _ScheduleWindow keeps its previous value (0 on
                    // the first load) and clock-in outside the fence stays off for the items.
                    if (enterprise!= null)
                    {
                        _ScheduleWindow = enterprise.ScheduleWindow;
                    }
                    ObservableCollection<ScheduleItem> newItems = new ObservableCollection<ScheduleItem>();
                    // The window runs from 12 hours ago to 14 days ahead, so loading at 10:00
                    // includes items from 22:00 the previous day.
                    List<ScheduleItem> items = ScheduleItemFactory.GetWorkerSchedule(Database,
                        AuthenticationService.CurrentUser.WorkerUID,
                        AuthenticationService.CurrentUser.EnterpriseUID,
                        DateTime.Now.AddHours(-12),
                        DateTime.Now.AddDays(14));

                    foreach (ScheduleItem item in items)
                    {
                        item.ScheduleWindow = Convert.ToDouble(_ScheduleWindow);
                        if (enterprise != null && enterprise.AllowClockInOutsideFence)
                        {
                            // When the enterprise allows clock-in outside the fence, each item is
                            // marked as range-checked without waiting for GPS.
                            item.CheckedGPSRange = true;
                        }
                        newItems.Add(item);
                    }
                    // A new collection replaces the old one, so the view learns of the change only
                    // through the blanket property change below.
                    _ScheduleItems = newItems;
                }

                // The geofence pass runs later on the current thread's dispatcher, so LoadData
                // returns before any distance is known and IsRunning stays true until the pass
                // ends. This is queued even when CurrentUser is null.
                Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () =>
                {
                    await CalculateGeofence(false, 0, 0, 0);
                });

                OnPropertyChanged(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            // Returns true in every case, including after an exception has been tracked.
            return true;
        }


        /// <summary>
        /// This is async void because it is a command handler, so every error is caught and tracked
        /// here. The checks run in order: GPS pass done, no visit in progress, enterprise and list
        /// loaded, item found, in range or outside-fence clock-in allowed, then an active matching
        /// care plan. An unknown id does nothing.
        /// </summary>
        public async void StartScheduledVisit(Guid scheduleItemId)
        {
            try
            {
                if (_GPSCompleted == true)
                {
                    if (_CurrentVisit == null || _CurrentVisit.Id == Guid.Empty)
                    {
                        if (_Enterprise != null && _ScheduleItems != null)
                        {
                            bool enterpriseSetting = _Enterprise.AllowClockInOutsideFence;
                            ScheduleItem item = _ScheduleItems.Where(x => x.SyncID == scheduleItemId).FirstOrDefault();
                            if (item != null)
                            {
                                if (enterpriseSetting || item.IsInRange)
                                {
                                    IVisitService _VisitService = Locator.Current.GetService<IVisitService>();
                                    bool foundCarePlan = false;

                                    // The first plan that is active now and matches the item's
                                    // CarePlanUID starts the visit; the break stops any later
                                    // plans being examined.
                                    foreach (AdmissionCarePlan plan in AdmissionCarePlanFactory.GetForClient(Database, item.ClientUID, AuthenticationService.CurrentUser.EnterpriseUID, item.CarePlanUID))
                                    {
                                        if (plan.IsActiveNow && plan.CarePlanUID == item.CarePlanUID)
                                        {
                                            // Care plan has been loaded into app
                                            foundCarePlan = true;

                                            Visit? visit = _VisitService.StartVisit(scheduleItemId);
                                            if (visit != null)
                                            {
                                                // The new visit's id is passed to the detail page as
                                                // a query parameter.
                                                await RoutingService.NavigateTo($"{Constants.PageItems.VisitDetailPage}?VisitID={visit.Id}", true);
                                            }
                                            else
                                            {
                                                ExceptionHandler.TrackErrorEvent("ScheduleListView.StartScheduledVisit", "visit is null");
                                                ShowMessage("The visit couldn't be created.  Please try again.", "Start Visit");
                                            }

                                            break;
                                        }
                                    }

                                    if (foundCarePlan == false)
                                    {
                                        ShowMessage("A care plan was not installed on this device.  Resync with the server and try again.", "Missing Care Plan");
                                        return;
                                    }
                                }
                                else
                                {
                                    ShowMessage("You are outside the geofence.  You need to be in the home in order to start the visit.", "Outside the Geofence");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            ExceptionHandler.TrackErrorEvent("ScheduleListView.StartScheduledVisit", "Null Enterprise");
                            ShowMessage("The visit couldn't be created.  The agency information wasn't configured on the device.", "Start Visit");
                            return;
                        }
                    }
                    else
                    {

                        ShowMessage("There is a visit already in progress.  End the current visit or cancel it to start a new visit.", "Visit In Progress");
                        return;
                    }
                }
                else
                {
                    // Reached when Start is tapped before the first geofence pass has finished.
                    ShowMessage("Checking GPS location.  Please wait...", "GPS Verification");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }


        /// <summary>
        /// Failures are tracked and turned into a GeoCoords with IsEnabled false instead of a
        /// faulted task, so callers only need to check IsEnabled. The request is dispatched on the
        /// current thread's dispatcher and uses the shared cancellation token.
        /// </summary>
        public Task<GeoCoords> GetLocation(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance)
        {
            // Wrap around callback in to a task to allow calling code to await
            ILocationService locationService = Locator.Current.GetService<ILocationService>();

            var locationTaskCompletionSource = new TaskCompletionSource<GeoCoords>(TaskCreationOptions.RunContinuationsAsynchronously);
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(async () => {
                try
                {
                    locationTaskCompletionSource.SetResult(await locationService.GetGeoCoordinatesAsync(quickCheck, clientUID, enterpriseUID, maxDistance, _CancellationToken.Token));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                    locationTaskCompletionSource.SetResult(new GeoCoords() { IsEnabled = false });
                }
            });

            return locationTaskCompletionSource.Task;
        }



        public async Task<bool> CalculateGeofence(bool currentVisitOnly, int clientUID, int enterpriseUID, int maxDistance)
        {
            SetRunning(true);
            // Always requests a quick check, whatever arguments are passed in.
            GeoCoords coordinates = await GetLocation(true, clientUID, enterpriseUID, maxDistance);

            if (coordinates.IsEnabled)
            {
                CompleteGeofenceUpdate(coordinates, false);
            }
            else
            {
                // Without a location, starts are unlocked only when clock-in outside the fence is
                // allowed; otherwise _GPSCompleted stays false and every start attempt shows the
                // wait message.
                if (_Enterprise?.AllowClockInOutsideFence == true)
                    _GPSCompleted = true;
                SetRunning(false);
            }
            return true;            
        }


        public async Task<bool> CalculateGeofenceBackground(bool currentVisitOnly, int clientUID, int enterpriseUID, int maxDistance)
        {
            // Skipped until a foreground pass has completed, so a background refresh never unlocks
            // starts on its own.
            if (_GPSCompleted == true)
            {
                ILocationService locationService = Locator.Current.GetService<ILocationService>();
                GeoCoords coordinates = await GetLocation(true, clientUID, enterpriseUID, maxDistance);

                if (coordinates.IsEnabled)
                {

                    CompleteGeofenceUpdate(coordinates, true);
                }
            }
            return true;
        }


        private bool CompleteGeofenceUpdate(GeoCoords coordinates, bool isBackground)
        { 
            // Only items inside their schedule window are measured; all other items keep their
            // previous range values.
            List<ScheduleItem> items = _ScheduleItems?.Where(si => si.InScheduleWindow)?.ToList() ?? new List<ScheduleItem>();
            int enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;

            long maxRange = long.MaxValue;
            long currentDistance = -1;

            foreach (var si in items)
            {
                int gpsRange;
                // A per-client override of the maximum range wins. Otherwise the enterprise
                // GPSMaxRange is used, or 0 when no enterprise is loaded, which means only a
                // distance of 0 counts as in range.
                int? enterpriseGpsRange = ClientFactory.GetClient(Database, si.ClientUID, enterpriseUID)?.OverrideGPSMaxRangeFeet;
                if (enterpriseGpsRange != null)
                {
                    gpsRange = (int)enterpriseGpsRange;
                }
                else
                {
                    gpsRange = _Enterprise?.GPSMaxRange ?? 0;
                }

                // Items are marked as checked even when they are not Scheduled, although such
                // items get no distance.
                si.CheckedGPSRange = true;
                if (si.ScheduleStatus == ScheduleItem.ScheduleStatuses.Scheduled)
                {
                    // Reset for each item, so one client's nearest address does not carry over to
                    // the next.
                    maxRange = long.MaxValue;
                    foreach (ClientAddress address in ClientAddressFactory.GetForClient(Database, si.ClientUID, enterpriseUID, DateTime.Now))
                    {
                        if (address.HasGeoLocation)
                        {
                            // Calculate the distance
                            currentDistance = LocationHelper.GetDistanceInFeet(new Microsoft.Maui.Devices.Sensors.Location(Convert.ToDouble(address.Latitude), Convert.ToDouble(address.Longitude)), new Microsoft.Maui.Devices.Sensors.Location(coordinates.Latitude, coordinates.Longitude));
                            // Keeps the distance to the nearest geolocated address; the loop stops
                            // early once an address falls within range.
                            if (currentDistance < maxRange)
                            {
                                maxRange = (long)currentDistance;
                            }
                        }

                        if (maxRange <= gpsRange)
                        {
                            break;
                        }
                    }
                    // If no address has a geolocation, maxRange stays at long.MaxValue, which
                    // leads to "No Address" below.
                    si.GeofenceDistance = maxRange;
                    si.IsInRange = maxRange <= gpsRange;

                    if (maxRange <= gpsRange)
                    {
                        si.IsInRange = true;
                        si.DistanceToRange = "0 (ft)";
                    }
                    else
                    {
                        si.IsInRange = false;
                        // For example, a nearest address 3,000 ft away with a 500 ft range gives
                        // 2,500, shown as "2,500 (ft)". An address 11,060 ft away gives 10,560,
                        // which is 10,560 / 5,280 = "2.00 (miles)".
                        decimal outOfRange = Convert.ToDecimal(maxRange - gpsRange);

                        if (outOfRange > 2640)
                        {
                            // Anything more than 2,640,000 ft (500 miles) out of range, including
                            // the long.MaxValue case for no geolocated address, displays as "No
                            // Address".
                            if (outOfRange > 2640000)
                            { 
                                si.DistanceToRange = "No Address";
                            }
                            else
                            {
                                decimal distanceMiles = outOfRange / 5280;
                                si.DistanceToRange = $"{distanceMiles.ToString("###,###,##0.00")} (miles)";
                            }
                        }
                        else
                        {
                            si.DistanceToRange = $"{outOfRange.ToString("###,##0")} (ft)";
                        }
                    }
                }
            }

            // A background pass leaves IsRunning as it was but still refreshes all bindings
            // through SetRunning.
            if (isBackground == false)
            {
                SetRunning(false);
            }
            else
            {
                SetRunning(IsRunning);
            }

            // Set after the loop, so starts stay blocked until every in-window item has a range
            // result.
            _GPSCompleted = true;
            return true;
        }


        public void SetRunning(bool b)
        {
            IsRunning = b;
            // Passing null refreshes every binding, including IsIdle, which is derived from
            // IsRunning.
            OnPropertyChanged(null);
        }

    }
}
