/*
 * Drives a diagnostics screen that shows network access, server reachability, GPS readings and the
 * build mode as display strings. RunDiagnostics resets every status to "Checking..." and starts
 * the network, server and optional GPS tests without awaiting them. Each test writes its own
 * status and raises a blanket property change when it ends, so results appear in whatever order
 * they finish. Location readings arrive three ways, all writing the same GPS fields: the one-shot
 * TestGPS, PositionChanged from the base listener, and LocationMessage broadcasts registered in
 * the constructor. Dispose reverses that registration and stops the listener, and CheckModeCode
 * switches the persisted mode when a recognised code is entered.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;

namespace IxnoTo.EltaNix.ViewModels.Diagnostics
{
    public class DiagnosticViewModel : BaseViewModel
    {
        public ICommand EndVisitCommand { get; private set; }

        public string NetworkStatus { get; set; } = "Checking...";
        public string AscendServerStatus { get; set; } = "Checking...";

        public string GPSStatus { get; set; } = "Checking...";

        public string GPSLatitude { get; set; } = "";
        public string GPSLongitude { get; set; } = "";
        public string GPSAccuracy { get; set; } = "";
        public string GPSTime { get; set; } = "";
        public bool ShowURL { get; set; } = false;
        public GeoCoords Location { get; set; }
        public int LocationChangedCounter { get; set; } = 0;

        public string TestTime { get; set; } = "";

        public string AscendURL { get; set; } = "";

        public string CurrentMode { get; set; } = "Production";
        public string ModeCode { get; set; } = "";

        public event EventHandler? OnLocationChanged;

        public bool HasLocation 
        {
            // A latitude and longitude of exactly 0.0 are treated as no fix, so a disabled or
            // never-filled location gives false.
            get { return Location != null && Location.IsEnabled && (Location.Latitude != 0.0 || Location.Longitude != 0.0); }
        }


        /*
         * Constructor
         */
        public DiagnosticViewModel() : base()
        {
            // Start the GPS Location
            LocationServiceHelper.StartLocationService();

            // Register the message handler for when the position gets updated since this is an event coming from the native code
            WeakReferenceMessenger.Default.Register<LocationMessage>(this, (r, message) =>
            {
                // The message can arrive from native code off the UI thread, so the bound fields
                // are set on the main thread. Only the display strings change here; Location and
                // LocationChangedCounter are left as they are.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    GPSLatitude = message.Latitude.ToString();
                    GPSLongitude = message.Longitude.ToString();

                    if (message.Accuracy.HasValue == true)
                    {
                        GPSAccuracy = message.Accuracy.ToString();
                    }
                    else
                    {
                        GPSAccuracy = "?";
                    }

                    if (message.LocationTime.HasValue == true)
                    {
                        DateTimeOffset lt = message.LocationTime.Value;
                        lt = lt.ToLocalTime();

                        // Uses a 12-hour clock with seconds, so 14:05:09 local time shows as
                        // "02:05:09 PM". The other GPS paths drop the seconds.
                        GPSTime = lt.ToString("hh:mm:ss tt");
                    }
                    else
                    {
                        GPSTime = "?";
                    }
                });
            });

            // Any mode other than Staging or Development, including unknown values, displays as
            // Production.
            DeviceInformation.Modes currentMode = SystemConfiguration.Mode;
            switch (currentMode)
            {
                case DeviceInformation.Modes.Staging:
                    CurrentMode = "Staging";
                    break;

                case DeviceInformation.Modes.Development:
                    CurrentMode = "Development";
                    break;

                default:
                    CurrentMode = "Production";
                    break;
            }
        }

        public void StartGPS()
        {
            // Fire-and-forget: the empty continuation discards both the result and any exception
            // of the listening task.
            StartGPSListening().ContinueWith((x) =>
            {
            });
        }

        protected override async Task PositionChanged(GeoCoords coordinates)
        {
            // The counter increases even when coordinates is null, so it counts callbacks received
            // rather than fixes.
            LocationChangedCounter++;
            if (coordinates != null)
            {
                Location = coordinates;

                GPSLatitude = coordinates.Latitude.ToString();
                GPSLongitude = coordinates.Longitude.ToString();

                if (coordinates.Accuracy.HasValue == true)
                {
                    GPSAccuracy = coordinates.Accuracy.ToString();
                }
                else
                {
                    // A missing accuracy shows as "-1" on this path, while the message handler
                    // shows "?".
                    GPSAccuracy = (-1d).ToString();
                }
                
                DateTimeOffset lt = coordinates.Timestamp;
                lt = lt.ToLocalTime();

                GPSTime = lt.ToString("hh:mm tt");
                
                if (OnLocationChanged!=null)
                {
                    OnLocationChanged(this, new EventArgs());
                }

                // Passing null raises a change for every property, so all bound labels, including
                // HasLocation, refresh.
                OnPropertyChanged(null);
            }
        }


        /// <summary>
        /// Reverses the constructor's message registration and stops the listener that StartGPS
        /// began.
        /// </summary>
        public void Dispose()
        {
            // No longer listen for position change messages
            WeakReferenceMessenger.Default.Unregister<LocationMessage>(this);

            // Stop the GPS Location
            StopGPSListening().ContinueWith((x) =>
            {
            });
        }



        public void CheckModeCode()
        { 
            // A null code is treated as empty and surrounding whitespace is ignored; an empty code
            // leaves the mode unchanged.
            switch ((ModeCode ?? "").Trim())
            {
                case "STAGING_MODE_CODE_PLACEHOLDER":
                    CurrentMode = "Staging";
                    SystemConfiguration.UpdateMode(Database, DeviceInformation.Modes.Staging);
                    break;

                case "DEVELOPMENT_MODE_CODE_PLACEHOLDER":
                    CurrentMode = "Development";
                    SystemConfiguration.UpdateMode(Database, DeviceInformation.Modes.Development);
                    break;

                case "":
                    break;

                // Any unrecognised code resets the mode to Production, writing to the database
                // only when the mode was not already Production.
                default:
                    if (CurrentMode != "Production")
                    {
                        CurrentMode = "Production";
                        SystemConfiguration.UpdateMode(Database, DeviceInformation.Modes.Production);
                    }
                    break;
            }
            OnPropertyChanged(null);
        }



        public void RunDiagnostics(bool includeGPS)
        {
            // The fields are reset before the tests start, so results from a previous run are not
            // shown while the new run is in progress.
            NetworkStatus = "Checking...";
            AscendServerStatus = "Checking...";
            GPSStatus = "Checking...";

            GPSLatitude = "";
            GPSLongitude = "";
            GPSAccuracy = "";
            GPSTime = "";

            try
            {
                // The tests are started but not awaited, so this method returns at once and the
                // tests run concurrently.
                TestNetwork().ContinueWith((x) =>
                { 
                
                });

                TestServerConnection().ContinueWith((x) =>
                {
                });

                if (includeGPS == true)
                {
                    TestGPS().ContinueWith((x) =>
                    {
                    });
                    // After the one-shot reading, StartGPS begins continuous updates, which arrive
                    // through PositionChanged.
                    StartGPS();
                }
            }
            catch (Exception ex)
            {

            }
        }




        /// <summary>
        /// Always returns true and reports its outcome only through GPSStatus. A failed enabled
        /// check gives "Permissions not granted", null coordinates or a thrown error give
        /// "Exception", and coordinates with IsEnabled false give "Location Services Not Enabled".
        /// </summary>
        public async Task<bool> TestGPS()
        {
            try
            {
                GPSStatus = "Checking...";
                OnPropertyChanged(null);

                // Records when this test ran, so it can be shown next to the result.
                TestTime = DateTime.Now.ToString("hh:mm tt");
                bool isLocationEnabled = await CheckGPSStatus();
                if (isLocationEnabled == true)
                {
                    GeoCoords coordinates = await GetLocation();
                    if (coordinates != null)
                    {
                        if (coordinates.IsEnabled)
                        {
                            Location = coordinates;
                            GPSLatitude = coordinates.Latitude.ToString();
                            GPSLongitude = coordinates.Longitude.ToString();

                            if (coordinates.Accuracy.HasValue == true)
                            {
                                GPSAccuracy = coordinates.Accuracy.ToString();
                            }
                            else
                            {
                                GPSAccuracy = (-1d).ToString();
                            }

                            DateTimeOffset lt = coordinates.Timestamp;
                            lt = lt.ToLocalTime();

                            GPSTime = lt.ToString("hh:mm tt");

                            GPSStatus = "Completed";

                            if (OnLocationChanged != null)
                            {
                                OnLocationChanged(this, new EventArgs());
                            }
                        }
                        else
                        {
                            GPSStatus = "Location Services Not Enabled";
                        }
                    }
                    else
                    {
                        GPSStatus = "Exception";
                    }
                }
                else
                {
                    GPSStatus = "Permissions not granted";
                }
            }
            catch (Exception e)
            {
                GPSStatus = "Exception";
            }

            OnPropertyChanged(null);
            return true;
        }

        /// <summary>
        /// LocationService is called on the main thread and its result is handed back through a
        /// TaskCompletionSource. RunContinuationsAsynchronously keeps the awaiting code from
        /// resuming inline inside the main-thread callback. An exception from the service faults
        /// the returned task, and TestGPS catches it.
        /// </summary>
        private Task<bool> CheckGPSStatus()
        {
            // Wrap around callback in to a task to allow calling code to await
            var locationTaskCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    locationTaskCompletionSource.SetResult(await LocationService.IsLocationEnabled(CancellationToken.None));
                }
                catch (Exception ex)
                {
                    locationTaskCompletionSource.SetException(ex);
                }
            });

            return locationTaskCompletionSource.Task;
        }


        /// <summary>
        /// Uses the same main-thread wrapping as CheckGPSStatus. It passes quickCheck false and
        /// zero for the client, enterprise and distance arguments.
        /// </summary>
        public Task<GeoCoords> GetLocation()
        {
            // Wrap around callback in to a task to allow calling code to await
            var locationTaskCompletionSource = new TaskCompletionSource<GeoCoords>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    locationTaskCompletionSource.SetResult(await LocationService.GetGeoCoordinatesAsync(false, 0, 0, 0, CancellationToken.None));
                }
                catch (Exception ex)
                {
                    locationTaskCompletionSource.SetException(ex);
                }
            });

            return locationTaskCompletionSource.Task;
        }

        /*
         * TESTS
         */
        private async Task<ConnectionTestResults> TestServerConnection()
        {
            try
            {
                // The endpoint is captured before the test, so it can be shown even if the test
                // throws.
                AscendURL = SystemConfiguration.GetURIEndPoint;
                ConnectionTestResults ctr = await AuthenticationService.TestConnection(CancellationToken.None);
                // A status outside the three cases handled here leaves AscendServerStatus as it
                // was, for example "Checking...".
                switch (ctr.Status)
                {
                    case ConnectionTestResults.ConnectionTestStatus.Success:
                        AscendServerStatus = "Connected";
                        break;

                    case ConnectionTestResults.ConnectionTestStatus.Exception:
                        AscendServerStatus = "Test Failed";
                        break;

                    case ConnectionTestResults.ConnectionTestStatus.NoConnection:
                        AscendServerStatus = "No Connection";
                        break;
                }

                OnPropertyChanged(null);

                return ctr;
            }
            catch (Exception e)
            {
                // A thrown exception is reported the same way as an Exception status, so the
                // caller always receives a result object.
                ConnectionTestResults ctr = new ConnectionTestResults();
                ctr.Status = ConnectionTestResults.ConnectionTestStatus.Exception;
                AscendServerStatus = "Test Failed";
                OnPropertyChanged(null);

                return ctr;
            }
        }

        private async Task<bool> TestNetwork()
        {
            try
            {
                // Task.Run reads NetworkAccess off the calling thread.
                NetworkAccess accessType = await Task.Run(() => { return Connectivity.NetworkAccess; });

                switch (accessType)
                {
                    case NetworkAccess.ConstrainedInternet:
                        NetworkStatus = "Constrained Internet";
                        break;

                    case NetworkAccess.Internet:
                        NetworkStatus = "Internet";
                        break;

                    case NetworkAccess.Local:
                        NetworkStatus = "Local Network Only";
                        break;

                    case NetworkAccess.None:
                        NetworkStatus = "No Internet Detected";
                        break;

                    case NetworkAccess.Unknown:
                        NetworkStatus = "Unable to determine";
                        break;
                }
            }
            catch
            {
                NetworkStatus = "Exception";
            }

            // Raised after both success and failure, so the network label always updates.
            OnPropertyChanged(null);
            return true;
        }
    }
}
