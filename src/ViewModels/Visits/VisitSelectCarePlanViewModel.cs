/*
 * Backs the page where a worker picks a care plan to start a visit for one client, identified by a
 * GUID passed in as a query property. Init loads the client and keeps only the admissions and care
 * plans the current user is authorized for. It attaches authorization utilization figures to each
 * plan, then starts a repeating timer that reads the device location and works out how far the
 * client is from the allowed range. Selecting a plan runs the over-authorization check, and its
 * callback starts the visit and navigates to the visit detail page. _StopTimer is the flag every
 * timer tick reads to decide whether to keep polling, and IsRunning tracks busy state for the
 * view.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services.Location;
using IxnoTo.EltaNix.Services.Routing;
using Microsoft.Maui.Controls;
using Splat;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Devices.Sensors;
using IxnoTo.EltaNix.Models.Workers;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
	/// <summary>
	/// Shell navigation copies the ClientSyncID query parameter into the write-only ClientSyncID
	/// property, which has to happen before LoadCarePlans reads _ClientSyncID.
	/// </summary>
	[QueryProperty(nameof(ClientSyncID), nameof(ClientSyncID))]
	internal class VisitSelectCarePlanViewModel : VisitSelectionBaseViewModel
    {

		public Client Client { get; set; } = new Client();

		public AuthorizationCheckStatus CurrentAuthorizationSummary { get; set; } = new AuthorizationCheckStatus();

		public ObservableCollection<AuthorizationUtilizationSummary> Summaries { get; set; } = new ObservableCollection<AuthorizationUtilizationSummary>();

		public ICommand SelectCarePlanCommand { get; private set; }

		public ICommand OpenAuthCommand { get; private set; }

		public ICommand CloseAuthCommand { get; private set; }

		public bool ShowAuthPopup { get; set; } = false;

		/// <summary>
		/// Timer period in milliseconds, so the location is refreshed every 10 seconds while
		/// polling is active.
		/// </summary>
		int REFRESH_TIME = 10000;

        ILocationService _LocationService;

        IRoutingService _RouterService;
        
        private bool _IsRunning = false;

        private MobileSupport _Enterprise = null;

        public string ClientSyncID
        {
            set
            {
                // Blank or whitespace input leaves _ClientSyncID as Guid.Empty, while non-GUID
                // text makes Guid.Parse throw a FormatException.
                if(!string.IsNullOrWhiteSpace(value))
                _ClientSyncID = Guid.Parse(value);
            }
        }

        private Guid _ClientSyncID = Guid.Empty;

        System.Threading.Timer _GPSRefreshTimer;
        /// <summary>
        /// Set while a location lookup is in flight so that a tick arriving meanwhile does not
        /// start a second overlapping lookup.
        /// </summary>
        private bool _LookingUpGPS = false;

        ICarePlan _SelectedCarePlan;
        public ICarePlan SelectedCarePlan
        {
            get 
            {
                return _SelectedCarePlan;
            }
            set
            {
                _SelectedCarePlan = value;
                OnPropertyChanged(nameof(SelectedCarePlan));
            }
        }

        /// <summary>
        /// Exposed through CarePlans; LoadCarePlans replaces the whole collection and then raises a
        /// change for every property instead of adding to this instance.
        /// </summary>
        private ObservableCollection<ICarePlan> _CarePlans = new ObservableCollection<ICarePlan>();
		/// <summary>
		/// Starts true, so any tick that fires before LoadCarePlans clears it just disables the
		/// timer.
		/// </summary>
		private bool _StopTimer = true;
		private System.Threading.CancellationTokenSource _CancellationToken = new System.Threading.CancellationTokenSource();

		public VisitSelectCarePlanViewModel()
        {
            // A due time of Timeout.Infinite creates the timer dormant; nothing ticks until
            // StartGeofenceTimer reschedules it.
            _GPSRefreshTimer = new System.Threading.Timer(GPSTimer_Tick, null, Timeout.Infinite, REFRESH_TIME);
            
            _LocationService = Locator.Current.GetService<ILocationService>();
            _RouterService = Locator.Current.GetService<IRoutingService>();

            // Mobile support settings are read once for the signed-in user's enterprise; their
            // GPSMaxRange is the fallback range used in CompleteGeofenceUpdate.
            int enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;         
            _Enterprise = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);

			//Binding Commands
			SelectCarePlanCommand = new RelayCommand<Guid>(id => SelectCarePlan(id));
			OpenAuthCommand = new RelayCommand<Guid>(id => OpenAuth(id));
			CloseAuthCommand = new RelayCommand(() => CloseAuth());
        }

        internal void Init()
        {
			// ContinueWith runs whether LoadCarePlans finished normally or faulted, so the timer
			// is restarted in both cases.
			LoadCarePlans().ContinueWith(x =>
            {
                StartGeofenceTimer();
			});
        }

        /// <summary>
        /// Finds the care plan with this Id, makes it the selected plan, and copies the summaries
        /// of the first authorization status for that plan into Summaries before showing the popup;
        /// with no matching status, Summaries stays empty and the popup stays hidden.
        /// </summary>
        internal async Task<bool> OpenAuth(Guid id)
        {
            this.Summaries.Clear();

			if (_AuthorizationStatuses?.Count > 0)
			{       
				if(_CarePlans?.Count > 0  )
				{
					foreach ( var carePlan in _CarePlans  )
					{
						if (carePlan.Id == id)
						{
                            this.SelectedCarePlan = carePlan;

							//set to the checked hours for the time
							foreach (var summary in _AuthorizationStatuses)
							{
								if (summary.CarePlan.Id == id)
								{
									this.ShowAuthPopup = true;
									CurrentAuthorizationSummary = summary;
									foreach (var x in summary.Summaries)
									{
										this.Summaries.Add(x);
									}

									// Notifications are raised only after Summaries is filled so
									// the popup binds to complete data.
									OnPropertyChanged(nameof(ShowAuthPopup));
									OnPropertyChanged(nameof(CurrentAuthorizationSummary));
									OnPropertyChanged(nameof(Summaries));
									break;
								}
							}

							break;
						}
					}

				}
			}
            return true;
		}

		/// <summary>
		/// Hides the authorization popup; SelectedCarePlan and Summaries keep their values until
		/// the next OpenAuth.
		/// </summary>
		internal async Task<bool> CloseAuth()
		{
			this.ShowAuthPopup = false;
			OnPropertyChanged(nameof(ShowAuthPopup));
			return true;
		}
        
        private void GPSTimer_Tick(object sender)
        {
			// A tick that finds the stop flag set turns the timer off, which is how StopTimer and
			// StartVisit halt polling.
			if (_StopTimer)
            {
                _GPSRefreshTimer.Change(Timeout.Infinite, REFRESH_TIME);
            }
            else
            {
                if (!_LookingUpGPS)
                {
                    _LookingUpGPS = true;

					CalculateGeofenceBackground(false).ContinueWith(x =>
                    {
                        if (!_StopTimer)
                        {
                            // After each lookup finishes, the timer is rescheduled a full period
                            // ahead, so the 10-second gap is counted from the end of the lookup
                            // and not its start.
                            _GPSRefreshTimer.Change(REFRESH_TIME, REFRESH_TIME);
                        }
                        _LookingUpGPS = false;
                    });
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                if (_IsRunning != value)
                {
                    _IsRunning = value;
                    OnPropertyChanged(nameof(IsRunning));
                }
            }
        }
       
        /// <summary>
        /// Has no change notification of its own; it is refreshed by the all-properties
        /// notification that SetRunning raises.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return !IsRunning;
            }
        }
                    
        public MobileSupport Enterprise
        {
            get
            {
                return _Enterprise;
            }
        }
       
        public ObservableCollection<ICarePlan> CarePlans
        {
            get
            {
                return _CarePlans;
            }

            set
            {

            }
        }

        internal void StopTimer()
        {
			_GPSRefreshTimer.Change(Timeout.Infinite, REFRESH_TIME);
            _StopTimer = true;
        }

        /// <summary>
        /// First tick comes 2 seconds after the call, then every REFRESH_TIME; clearing _StopTimer
        /// first keeps that tick from disabling the timer.
        /// </summary>
        internal void StartGeofenceTimer()
        {
            try
            {
                _StopTimer = false;
				_GPSRefreshTimer.Change(2000, REFRESH_TIME);//2 second start time
			}
			catch (Exception ex)
            {
				IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
            }
        }

		public Task<GeoCoords> GetLocation(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance)
		{
			// Every request shares one cancellation token source, so cancelling it would abort any
			// lookup in progress.
			return _LocationService.GetGeoCoordinatesAsync( quickCheck, clientUID, enterpriseUID, maxDistance, _CancellationToken.Token);
		}
      
        public async Task<bool> CalculateGeofenceBackground(bool currentVisitOnly)
        {
            try
            {
                // Uses a quick check with a max distance of 0; without a loaded client, both UIDs
                // are sent as 0.
                var coords = await GetLocation(true, Client?.ClientUID ?? 0, Client?.EnterpriseUID ?? 0, 0);
                if (coords.IsEnabled)
                {
                    CompleteGeofenceUpdate(coords, true);
                }
                else
                {
                    // With location services reported as disabled, the distance is left unchanged
                    // and only the busy state is cleared.
                    SetRunning(false);
                }
                return true;
            }
            catch (Exception ex)
            {
                IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
                SetRunning(false);
                return false;
            }
        }
      
		/// <summary>
		/// Finds how far the device is from the client's geolocated addresses and sets the client's
		/// range flag and display text; returns false only when an exception was caught.
		/// </summary>
		bool CompleteGeofenceUpdate(GeoCoords coordinates, bool updateProcessingStatus)
        {
            try
            {
                if (Client != null)
                {
                    // A per-client override in feet takes precedence over the enterprise
                    // GPSMaxRange.
                    int enterpriseMaxRange = Client.OverrideGPSMaxRangeFeet ?? _Enterprise.GPSMaxRange ;
					Client.Enterprise = Enterprise;

                    System.Int64 minDistance = Int64.MaxValue;
                    Int64 tempDistance = -1;

                    //Only really care about minimum distance, so break out as soon as we
                    //deteriming that we are within range
                    minDistance = Int64.MaxValue;
                    // Addresses without a geolocation are skipped, so with none geolocated
                    // minDistance stays at Int64.MaxValue.
                    foreach (var address in Client.GetAddresses(this.Database))
                    {
                        if (address.HasGeoLocation == true)
                        {
                            tempDistance = LocationHelper.GetDistanceInFeet(
                                new Microsoft.Maui.Devices.Sensors.Location((double)address.Latitude,
                                        (double)address.Longitude),
                                new Microsoft.Maui.Devices.Sensors.Location(coordinates.Latitude,  coordinates.Longitude)
                            );

                            if (tempDistance < minDistance)
                            {
                                minDistance = tempDistance;
                            }
                        }

                        // Stops at the first address that is within range, so GeofenceDistance is
                        // then that address's distance, not necessarily the smallest of all.
                        if(minDistance <= enterpriseMaxRange)
						{
                            ///Breakout early since we aren't out of range
                            break;
						}
                    }

                    Client.GeofenceDistance = minDistance;
                    Client.IsInRange = minDistance <= enterpriseMaxRange;
                    if(minDistance <=enterpriseMaxRange)
                    {
                        Client.IsInRange = true;
                        Client.DistanceToRange = "0 (ft)";
                    }
                    else
                    {
                        Client.IsInRange = false;
                        // Worked example: minDistance 3000 with range 500 gives 2500, which is not
                        // over 2640 and shows "2,500 (ft)"; minDistance 10000 gives 9500, shown as
                        // 9500/5280 = "1.80 (miles)".
                        decimal distanceToDisplay = Convert.ToDecimal(minDistance - enterpriseMaxRange);
                        if(distanceToDisplay > 2640)
                        {
                            //Display miles
                            if(distanceToDisplay > 2640000)
                            {
                                // Over 2,640,000 feet (500 miles) past the range, including the
                                // Int64.MaxValue case where no address has a geolocation, the text
                                // becomes "No Address".
                                Client.DistanceToRange = "No Address";
                            }
                            else
                            {
                                Client.DistanceToRange = (distanceToDisplay / 5280).ToString("###,###,##0.00") + " (miles)";
                            }
                        }
                        else
                        {
                            Client.DistanceToRange = (distanceToDisplay).ToString("###,##0") + " (ft)";
                        }
                    }

                    if (updateProcessingStatus)
                    {
                        SetRunning(false);
                    }
                }
                else if (updateProcessingStatus)
                {
                    SetRunning(false);
                }
                // An empty property name tells bindings that all properties changed, which
                // refreshes the client's distance fields.
                OnPropertyChanged(string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
                if (updateProcessingStatus)
                {
                    SetRunning(false);	
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the busy flag, then raises a change for all properties so derived values such as
        /// IsIdle update too.
        /// </summary>
        public void SetRunning(bool b)
        {
            IsRunning = b;
            OnPropertyChanged(String.Empty);
        }
        
        /// <summary>
        /// Builds the list of selectable care plans for the client and current user. Errors are
        /// tracked and clear the busy state, and whatever plans were collected before the error are
        /// still published.
        /// </summary>
        private async Task LoadCarePlans()
        {
            this._StopTimer = false;
            SetRunning(true);
            ObservableCollection<ICarePlan> carePlans = new ObservableCollection<ICarePlan>();
			List<CarePlan> defaultCarePlans = new List<CarePlan>();

			try
            {
                Client = ClientFactory.GetClient(Database, _ClientSyncID);
                var caseAssignments = CaseAssignmentFactory.GetForWorker(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID);
                List<Employment> employmentList =  EmploymentFactory.GetForWorker(Database, AuthenticationService.CurrentUser.WorkerUID, DateTime.Now, AuthenticationService.CurrentUser.EnterpriseUID);
				var admissions = await System.Threading.Tasks.Task.Run(() => { return AdmissionFactory.GetForClientSyncID(Database, Client.SyncID, true); });

				var userAvailableAdmissions = new List<Admission>();

                // Keeps only admissions the worker is authorized for by current employment and
                // case assignments.
                for (var u = 0; u <= admissions.Count - 1; u++)
                {
                    if(admissions[u].IsUserAuthorized(employmentList, caseAssignments))
					{
                        userAvailableAdmissions.Add(admissions[u]);
					}
				}

				// With no usable admission the user is alerted, an empty list is published, and
				// the geofence timer is not started here.
				if (userAvailableAdmissions.Count == 0)
                {
                    SetRunning(false);
                    await this.AlertService.ShowError("There isn't an active admission for this client.  Contact your supervisor.", "Start Visit", "OK", null);
                    _CarePlans = carePlans;
                    OnPropertyChanged(string.Empty);
                    return;
                }

				CurrentUser currentUser = AuthenticationService.CurrentUser;
				for (int j = 0; j <= userAvailableAdmissions.Count - 1; j++)
                {
                    if (userAvailableAdmissions[j].CarePlansDB != null)
                    {

                        // Admission care plans that require a schedule are excluded, and null
                        // entries are skipped.
                        foreach (AdmissionCarePlan cp in userAvailableAdmissions[j].CarePlansDB.Where(cp => cp != null && cp.RequireSchedule == false))
                        {       
                            //Check if the user is authorized for the admission/care plan 
                            if( cp.IsUserAuthorized(currentUser)  == true)
							{
                                carePlans.Add(cp);
							}

                        }
                    }

                    //Check Default Care Plans, along with accounting for any default care plan overrides at the admission level
					if (userAvailableAdmissions[j].DefaultCarePlans?.Count > 0)
					{
						// For each default care plan, the first enterprise plan with that UID that
						// the user is authorized for and that is not already listed is stamped
						// with the admission's UID and added; an already listed one moves the
						// search to the next candidate.
						foreach (var defaultCarePlan in userAvailableAdmissions[j].DefaultCarePlans)
						{
							var enterprisePlans = IxnoTo.EltaNix.Models.Clients.CarePlanFactory.GetForCarePlanUID( Database, currentUser.EnterpriseUID, defaultCarePlan.CarePlanUID);
							foreach (var enterpriseCarePlan in enterprisePlans)
							{
								//Check if the user is authorized 
								if (enterpriseCarePlan.IsUserAuthorized(currentUser) == true)
								{
									var cp = enterpriseCarePlan;
									if (carePlans.Any(x => x.CarePlanUID == cp.CarePlanUID) == false &&
										defaultCarePlans.Any(x => x.CarePlanUID == cp.CarePlanUID) == false)
									{
										cp.AdmissionUID = defaultCarePlan.AdmissionUID;
										defaultCarePlans.Add(cp);
										carePlans.Add(cp);
										break;
									}
								}
							}
						}
					}
                }

                // An empty result only shows a message; utilization is still calculated and the
                // timer still started.
                if (carePlans.Count == 0)
                {
                    this.ShowMessage("There wasn't a care plan setup for this client or you weren't authorized so a visit couldn't be started.", "Start Visit", null, null, null);
                    SetRunning(false);
                }

                // Utilization is computed for all collected plans at once and kept for OpenAuth to
                // look up later.
                var authStatuses = AuthorizationUtilizationHelper.CalculateAuthorizationUtialization(Database, this.Enterprise, currentUser, carePlans.ToArray());
				this._AuthorizationStatuses = authStatuses;

				foreach (var auth in authStatuses)
				{
					// Each status is copied onto the first plan with a matching CarePlanUID only;
					// missing hour values become 0.
					foreach (var cp in carePlans.Where(x => x.CarePlanUID == auth.CarePlan.CarePlanUID))
					{
                        cp.AuthorizationStatus = auth;

						cp.CurrentHoursWorkedDay = auth.DailyWorkerHoursUsed.GetValueOrDefault();
						cp.CurrentHoursWorkedWeek = auth.WeeklyWorkerHoursUsed.GetValueOrDefault();

						cp.AllowedHoursDay = auth.DailyWorkerHoursAvailable.GetValueOrDefault();
						cp.AllowedHoursWeek = auth.WeeklyWorkerHoursAvailable.GetValueOrDefault();

						break;
					}
                }

                StartGeofenceTimer();
            }
            catch(Exception ex)
            {
                IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);

                SetRunning(false);
            }

            _CarePlans = carePlans;
            
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Looks up a plan by Id and hands it to the other overload; returns false when no plan
        /// matches or the list is empty.
        /// </summary>
        internal async Task<bool> SelectCarePlan(Guid id)
        {
            var retValue = false;
            if (_CarePlans?.Count > 0)
            {
                foreach (var cp in _CarePlans)
                {
                    if (cp.Id == id)
                    {
                        await SelectCarePlan(cp);
                        retValue = true;
                        break;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Receives the outcome of the over-authorization check for carePlan; the busy state is
        /// cleared either way and the visit is started only when retval is true.
        /// </summary>
        protected override void CheckOverAuthCallback(bool retval, ICarePlan carePlan)
        {
            SetRunning(false);
            if (retval == true)
            {
                StartVisit(carePlan);
            }
        }

        /// <summary>
        /// Marks the view busy and runs the over-authorization check with the enterprise settings;
        /// a null plan just clears the busy state. Always returns true, whatever the check decides.
        /// </summary>
        internal async Task<bool> SelectCarePlan(ICarePlan carePlan)
        {         
            var retval = true;
            SetRunning(true);
            if (carePlan != null)
            {
                var enterprise = GetMobileSupport();
                await CheckOverAuth(carePlan, enterprise);
            }
            else
            {
                SetRunning(false);
            }
            OnPropertyChanged(String.Empty);
            return retval;
        }

        /// <summary>
        /// Setting the stop flag first makes the next timer tick turn polling off before the page
        /// is left.
        /// </summary>
        private async Task<bool> StartVisit(ICarePlan carePlan)
        {
            _StopTimer = true;
            var visit = VisitService.StartVisit(AuthenticationService.CurrentUser.WorkerUID, Client, carePlan);
            await _RouterService.GoBack();
            // The selection page is popped first, then the detail page is opened with the new
            // visit's Id in its query string.
            await _RouterService.NavigateTo($"VisitDetailPage?VisitID={visit.Id}", true);
            return true;
        }



	}
}
