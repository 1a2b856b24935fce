/*
 * Runs the login screen: it holds the entered credentials, a running flag and the view mode, and
 * signs the user in by password or biometrics through the authentication service. StartLogin sends
 * the credentials. LoginCompleted then runs on the main thread and either shows a status-specific
 * error or hands off to CompleteLogin. CompleteLogin warns about clock drift, checks location
 * services, offers a required app update, optionally stores the user's biometric opt-in and routes
 * home. CheckIfBiometricAuthIsEnabled works out EnableBiometricAuth and caches the matching user,
 * and LoginBiometric and the biometric label rely on that cache. Credentials are filled lazily
 * from the stored current user the first time they are read.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Services.Location;
using IxnoTo.EltaNix.Services.Routing;
using IxnoTo.EltaNix.ViewModels;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Splat;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace IxnoTo.EltaNix.Security.ViewModels
{
    public class LoginViewModel: BaseViewModel
    {


        /// <summary>
        /// Backing field for CurrentViewMode; its setter notifies the three Is*Mode properties that
        /// derive from it.
        /// </summary>
        private ViewMode _CurrentViewMode;
        private CredentialModel _Credentials = new CredentialModel();
        /// <summary>
        /// Set before InitializeCredentials does any work, so reading Credentials during
        /// initialization does not start it again.
        /// </summary>
        private bool _InitializedCredentials = false;
        private bool _IsRunning = false;
        /// <summary>
        /// User record cached for biometric sign-in, found by the current domain and user name;
        /// null means no biometric user is known yet.
        /// </summary>
        private User _User;
        private IRoutingService? _RoutingService;
        private IAuthenticationService? _AuthenticationService;
        private ILocationService _LocationService;
        private IDatabaseConnection _DatabaseConnection;
        /// <summary>
        /// Static, so one value is shared by every LoginViewModel instance; CompleteLogin reads it
        /// to decide whether to save the biometric opt-in on the signed-in user.
        /// </summary>
        private static bool _EnableBiometricAfterLogin = false;
        /// <summary>
        /// Any dependency passed in is used as given; each one left null is resolved from Splat's
        /// Locator.Current instead.
        /// </summary>
        public LoginViewModel(IRoutingService? routingService = null, IAuthenticationService? authenticationService = null, ILocationService? locationService = null, IDatabaseConnection? databaseConnection = null)
        {

            LoginCommand = new RelayCommand(async () => { Login(); },() => { return true; });
            LoginBiometricCommand = new RelayCommand(async () => {  LoginBiometric(); }, () => { return true; });
            _RoutingService = routingService == null ? Locator.Current.GetService<IRoutingService>() : routingService;
            _AuthenticationService = authenticationService == null ? Locator.Current.GetService<IAuthenticationService>() : authenticationService;
            _LocationService = locationService == null ? Locator.Current.GetService<ILocationService>() : locationService;            
            _DatabaseConnection = databaseConnection == null ? Locator.Current.GetService<IDatabaseConnection>() : databaseConnection;
            _Credentials.PropertyChanged += _Credentials_PropertyChanged;
            var environment = "";
            // A failure reading the environment name is ignored and leaves the empty string, so
            // the title is then "Login " with nothing after it.
            try { environment = SystemConfiguration.GetEnvironmentName ?? ""; } catch { }
            PageTitle = "Login " + environment;
        }


        /// <summary>
        /// Login for user information
        /// </summary>
        internal void Login()
        {
                       
        }

        /// <summary>
        /// Static accessor over the shared flag; setting it on one instance affects every later
        /// CompleteLogin.
        /// </summary>
        internal static bool EnableBiometricAfterLogin
        {
            get
            {
                return _EnableBiometricAfterLogin;
            }
            set
            {
                _EnableBiometricAfterLogin = value;
            }
        }

        /// <summary>
        /// Attempts to login using biometrics
        /// </summary>
        internal async Task LoginBiometric()
        {
            // Set first so the UI shows busy while the device check and prompt run; the branches
            // below clear it on their exit paths.
            this.IsRunning = true;
            try
            {
                var enabled = await CrossFingerprint.Current.IsAvailableAsync(false);
                if (enabled)
                {
                    // Uses the user cached by CheckIfBiometricAuthIsEnabled when there is one;
                    // otherwise it looks the user up from the current credentials.
                    if (_User == null)
                    {
                        _User = UserFactory.GetForDomainAndUser(this.Database, this.Credentials.DomainName, this.Credentials.UserName);
                    }
                    if (_User != null)
                    {

                        // A stored user who has not turned on biometrics is sent to the enable
                        // page, keyed by the user's SyncID, instead of being prompted.
                        if (!_User.EnableBiometricAuthentication)
                        {
                            this.IsRunning = false;
                            await this.Redirect("EnableBiometricAuthenticationPage?id=" + _User.SyncID.ToString());
                        }
                        else
                        {
                            var request = new AuthenticationRequestConfiguration("Authentication", "Authenticate access to your personal data");
                            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
                            if (result.Authenticated)
                            {

                                // Serves as a flag (0 or 1) so that a fault seen inside the
                                // continuation can drive the alert after the await.
                                var failed = 0;
                                try
                                {
                                    // The continuation, not StartLogin itself, is awaited, so a
                                    // fault in StartLogin shows up as x.IsFaulted instead of being
                                    // thrown here. StartLogin posts LoginCompleted to the main
                                    // thread and returns, so errors raised inside LoginCompleted
                                    // are not seen here.
                                    await this.StartLogin(true).ContinueWith(x =>
                                    {
                                        this.IsRunning = false;
                                        if (x.IsFaulted)
                                        {
                                            failed = 1;
                                        }
                                    });
                                }
                                catch (Exception ex)
                                {
                                    failed = 1;
                                }
                                if (failed == 1)
                                {
                                    await this.AlertService.ShowMessage("There was an error with the biometric authentication.  You need to authenticate with the password.", "Biometric Authentication Failed");
                                    this.IsRunning = false;
                                }

                            }
                            else if (result.Status != FingerprintAuthenticationResultStatus.FallbackRequested)
                            {
                                await this.AlertService.ShowMessage("There was an error with the biometric authentication.  You need to authenticate with the password.", "Biometric Authentication Failed");

                                this.IsRunning = false;
                            }
                            else
                            {
                                this.IsRunning = false;
                            }
                        }

                    }
                    else
                    {
                        this.IsRunning = false;
                    }
                }
                else
                {
                    this.IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                this.IsRunning = false;
            }
        }

        /// <summary>
        /// True only after CheckIfBiometricAuthIsEnabled has both allowed biometrics and found a
        /// stored user.
        /// </summary>
        public bool ShowBiometricAuth
        {
            get { return EnableBiometricAuth && _User != null; }
        }

        /// <summary>
        /// Guard meant to stop overlapping checks while the availability query is pending.
        /// </summary>
        private bool _CheckingBiometricSettings = false;
        /// <summary>
        /// Determins if the biometric options should be shown, 
        /// This also selects the stored user temporarily if the user should enable biometric authentication for future logins
        /// </summary>
        internal void CheckIfBiometricAuthIsEnabled()
        {
            if (!_CheckingBiometricSettings)
            {
                _CheckingBiometricSettings = true;
                // Cleared first so a user cached by an earlier check is not reused if this check
                // finds no match.
                _User = null;
                try
                {
                    // The rest of the check runs in a continuation once the device reports whether
                    // biometrics are available; if they are not, only the refresh at the end runs.
                    CrossFingerprint.Current.IsAvailableAsync(false).ContinueWith(x =>
                    {
                        // Loads the stored user name and domain before they are used for the
                        // support and user lookups.
                        if (!_InitializedCredentials)
                        {
                            this.InitializeCredentials();
                        }
                        if (x.Result)
                        {
                            // Mobile support settings are looked up per domain. No record disables
                            // biometrics. A record with AllowBiometricAuth false leaves
                            // EnableBiometricAuth as it was.
                            var support = MobileSupportFactory.GetForDomainName(this.Database, this.Credentials.DomainName);
                            if (support != null)
                            {
                                var device = DeviceInformationFactory.GetDeviceInformation(Database);
                                if (support.AllowBiometricAuth)
                                {
                                    // When each device must opt in, the device's own setting
                                    // decides; otherwise the domain setting alone turns biometrics
                                    // on.
                                    if (support.BiometricRequireIndividualAuth)
                                    {
                                        this.EnableBiometricAuth = device.EnableBiometricAuth;
                                    }
                                    else
                                    {
                                        EnableBiometricAuth = true;
                                    }
                                    if (EnableBiometricAuth)
                                    {
                                        _User = UserFactory.GetForDomainAndUser(this.Database, this.Credentials.DomainName, this.Credentials.UserName);
                                    }
                                }
                            }
                            else
                            {
                                _User = null;
                                EnableBiometricAuth = false;
                            }
                        }
                        // A null property name asks bindings to refresh every property, which is
                        // how views learn of the plain EnableBiometricAuth auto-property changing.
                        OnPropertyChanged(null);
                        _CheckingBiometricSettings = false;
                    });
                }
                catch (Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                    EnableBiometricAuth = false;
                    _CheckingBiometricSettings = false;
                }
            }
            _CheckingBiometricSettings = false;
        }

        /// <summary>
        /// Determines if we are authenticated using Biometric auth Temporarily
        /// </summary>
        internal bool IsBiometricAuthEnabledForUser
        {
            get
            {
                // Requires all three: biometrics allowed, a cached user, and that user having
                // opted in.
                return EnableBiometricAuth && _User != null && _User.EnableBiometricAuthentication;
            }
        }

        /// <summary>
        /// Raises no change notification of its own; CheckIfBiometricAuthIsEnabled refreshes the
        /// bindings after setting it.
        /// </summary>
        public bool EnableBiometricAuth { get;  set; }


        /// <summary>
        /// Sets the stored credentials for the user from the existing user if applicable
        /// </summary>
        private void InitializeCredentials()
        {
            try
            {
                // Marked before the lookup, so the Credentials getter reached from
                // CheckIfBiometricAuthIsEnabled does not call back into this method.
                _InitializedCredentials = true;
                var user = CurrentUserFactory.GetCurrentUser(this.Database);
                if (user != null)
                {
                    _Credentials.UserName = user.UserName;
                    _Credentials.DomainName = user.DomainName;
                }
                // Re-runs the biometric check now that the domain and user name may have changed.
                CheckIfBiometricAuthIsEnabled();
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        private async Task LoginCompleted(LoginResults results)


        {

            // The login must both succeed (either kind) and return a user with a positive UserUID.
            // A null User makes the lifted comparison false, so it falls through to the failure
            // branch.
            if ((results.Status == LoginResults.SignInStatus.Success || results.Status == LoginResults.SignInStatus.SuccessBiometric) && results.User?.UserUID > 0)
            {
                await CompleteLogin(results);
            }
            else
            {
                LoginFailed();

                // Default text covers statuses that have no case below, such as a wrong password.
                var message = "The user name or password is not valid.  Please try again.";
                switch (results.Status)
                {
                    case LoginResults.SignInStatus.LocalCredentialsExpired:
                        message = "Your credentials have expired on this device and a connection could not be established with the server.  Retry the login when you have an internet connection.";
                        break;
                    case LoginResults.SignInStatus.Locked:
                    case LoginResults.SignInStatus.Disabled:
                    case LoginResults.SignInStatus.Deleted:
                        message = "Your account has been locked.  Contact the technical support at your agency to assist.";
                        break;
                    case LoginResults.SignInStatus.Exception:
                        message = "There was an error attempting to process the login.  Please restart the app and try again.";
                        break;
                    case LoginResults.SignInStatus.NotConnected:
                        message = "A connection could not be established with the server and there is not an account on this device.  Retry the login when you have an internet connection.";
                        break;
                }
                // Shown after LoginFailed has already cleared the running flag and the password,
                // so the form is ready to retry once the alert closes.
                await this.AlertService.ShowError(message, "Login", "Close", () => { });
            }
        }
        /// <summary>
        /// Called when the login fails.  This resets the password on the view model
        /// </summary>
        internal void LoginFailed()
        {
            this.IsRunning = false;
            // Goes through the Credentials getter, so it can trigger lazy initialization if
            // nothing has read the credentials before.
            Credentials.Password = "";
        }

        internal  async Task CheckLocationServices()
        {
            try
            {
                await this.ValidationLocationServices();
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        /// <summary>
        /// Attempts to redirect to the home page
        /// </summary>
        internal async Task Redirect(string route)
        {
            // A null route is passed as an empty string.
            await _RoutingService.NavigateTo(route == null ? "" : route);
        }

        internal  void RedirectToHome()
        {
            try
            {
                // Devices with an unassigned assignment type go to device configuration; any other
                // type goes to the main page.
                var type = DeviceInformationFactory.GetDeviceInformation(this.Database).AssignmentType;
                if(type == DeviceInformation.AssignmentTypes.Unassigned)
                {
                    _RoutingService.NavigateTo("DeviceConfigurationPage", true).ContinueWith(z =>
                    {

                    });
                }
                else
                {
                    _RoutingService.NavigateTo("MainPage", true).ContinueWith(z =>
                    {

                    });
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        internal void CheckLocationServicesAndRedirectToHome()
        {
            try
            {
                // Home navigation follows location validation whether it succeeded or faulted,
                // because ContinueWith runs in both cases.
                this.ValidationLocationServices().ContinueWith(x =>
                {
                    this.RedirectToHome();
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }



        internal async Task CompleteLogin(LoginResults results)
        {

            var service = this.AlertService;
            if (results.DeviceTimeDiscrepency)
            {
                // The clock warning is only a notice; its callback does nothing, so login goes on
                // whichever button is pressed.
                await service.ShowMessage("There may be a problem with the clock on your device because it isn't in sync with the Ascend EVV servers.  Check the time and your time zone to make sure it is correct.", "Time Syncronization", "Ok", "Cancel", async (retval) => {
                });
            }

            try
            {
                // The empty continuation is awaited instead of the validation task itself, so a
                // fault in validation is not rethrown. The catch handles only an exception thrown
                // before a task is returned.
                await ValidationLocationServices().ContinueWith(x =>
                {

                });
            }
            catch(Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            var appUpdate = false;
            var appVersion = Locator.Current.GetService<IAppVersionAndBuild>();
            // The build number is parsed as a decimal to compare with the support record. For
            // example, build 42 against AndroidVersion 43 sets appUpdate; an AndroidVersion of 0
            // never does.
            var currentVersion = System.Convert.ToDecimal(appVersion.GetBuildNumber());

            if(results.Support != null)
            {
             
                if(results.Support.AndroidVersion > 0 && results.Support.AndroidVersion > currentVersion)
                {
                    appUpdate = true;
                }
            }

            // Saves the opt-in on the signed-in user's stored record, found by SyncID, so later
            // biometric checks see EnableBiometricAuthentication as true.
            if(_EnableBiometricAfterLogin)
            {
                var user = UserFactory.GetForSyncID(this.Database, results.User.SyncID);
                if(user != null)
                {
                    user.EnableBiometricAuthentication = true;
                    Database.Connection.Update(user);
                }
            }

            if (appUpdate)
            {
                if (service != null)
                {
                    // Answering yes opens the store page and leaves the user on the login screen
                    // with the running flag cleared. Answering no goes home without updating.
                    await service.ShowMessage("There is an update to the app that is required." + "\r\n\r\n" + "Do you want to go to the app store to install it now?", "New App Version", "Yes", "No", async (retval) => {
                        if (retval)
                        {
                            string appPackageName = "com.ixnoto.ascend";
                            var uri = @"https://play.google.com/store/apps/details?id=" + appPackageName;
                            try
                            {
                                await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(uri, Microsoft.Maui.ApplicationModel.BrowserLaunchMode.SystemPreferred);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.TrackError(ex);
                            }

                            this.IsRunning = false;
                        }
                        else
                        {
                            RedirectToHome();
                        }
                    });
                }
                else
                {
                    RedirectToHome();
                }
            }
            else
            {
                RedirectToHome();
            }
        }

        /// <summary>
        /// Any credential edit makes the login button re-evaluate, since EnableLogin depends on
        /// IsValidInput.
        /// </summary>
        private void _Credentials_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("EnableLogin");
        }

        public string PageTitle { get; set; } = "Login";

        /// <summary>
        /// The first read fills user name and domain from the stored current user and starts the
        /// biometric check; later reads return the same instance.
        /// </summary>
        public CredentialModel Credentials
        {
            get
            {
                if (!_InitializedCredentials)
                {
                    this.InitializeCredentials();
                }
                return _Credentials;
            }
        }

        public System.Windows.Input.ICommand LoginCommand { get; private set; }

        public System.Windows.Input.ICommand LoginBiometricCommand { get; private set; }


        /// <summary>
        /// Determines if the view is currently processing a command
        /// </summary>
        public bool IsRunning
        {
            // Each set raises the four properties derived from the flag, so the busy indicator and
            // login button update together.
            get { return _IsRunning; }
            set
            {
                _IsRunning = value;
                this.OnPropertyChanged("IsRunning");
                this.OnPropertyChanged("IsWaiting");
                this.OnPropertyChanged("EnableLogin");
                this.OnPropertyChanged("LoginText");
            }
        }

        /// <summary>
        /// Determines if the view is ready for input
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return !_IsRunning;
            }
        }

        /// <summary>
        /// Determines if the login button should be active
        /// </summary>
        public bool EnableLogin
        {
            get
            {
                // Reads the backing field directly, so checking it never triggers credential
                // initialization.
                return _IsRunning == false && _Credentials.IsValidInput;
            }
        }

        public string LoginText
        {
            get
            {
                return "Login";
            }
        }

        public string BiometricLoginText
        {
            get
            {
                var retval = "Login Face ID";
                // The label changes to the enable prompt when a stored user exists but has not
                // opted in, which matches LoginBiometric sending that user to the enable page.
                if (this.ShowBiometricAuth && _User != null && !_User.EnableBiometricAuthentication)
                {
                    retval = "Enable Face ID Authentication";
                }
                return retval;
            }
        }

        /// <summary>
        /// Defines the view mode for the current instance
        /// </summary>
        public enum ViewMode
        {
            /// <summary>
            /// The view is to allow a registered user to login
            /// </summary>
            Login,
            /// <summary>
            /// The view is to allow for Registration based on a passcode and Social Security Number
            /// </summary>
            Register,
            /// <summary>
            /// This registration view requires that the user accepts the terms and conditions for the app
            /// </summary>
            AcceptTerms
        }

        /// <summary>
        /// Determines the current mode for the view
        /// </summary>
        public ViewMode CurrentViewMode
        {
            get
            {
                    return _CurrentViewMode;
            }
            set
            {
                // Notifies only on a real change, so setting the same mode again causes no binding
                // refresh.
                if (_CurrentViewMode!= value)
                {
                    _CurrentViewMode = value;
                    this.OnPropertyChanged("CurrentViewMode");
                    this.OnPropertyChanged("IsLoginMode");
                    this.OnPropertyChanged("IsRegisterMode");
                    this.OnPropertyChanged("IsAcceptTermsMode");
                }
            }
        }

        /// <summary>
        /// True if in login mode
        /// </summary>
        public bool IsLoginMode
        {
            get
            {
                return _CurrentViewMode == ViewMode.Login;
            }
        }


        /// <summary>
        /// True if in register mode
        /// </summary>
        public bool IsRegisterMode
        {
            get
            {
                return _CurrentViewMode == ViewMode.Register;
            }
        }

        /// <summary>
        /// True if in accept terms mode
        /// </summary>
        public bool IsAcceptTermsMode
        {
            get
            {
                return _CurrentViewMode == ViewMode.AcceptTerms;
            }
        }

        /// <summary>
        /// Marks the credentials as biometric or password before sending them. The token is a
        /// default one that is never cancelled.
        /// </summary>
        internal async Task StartLogin(bool biometric)
        {
            Credentials.IsBiometric = biometric;
            var results = await AuthenticationService.Login(new CancellationToken(), Credentials);
            if(results != null)
            {
                // LoginCompleted shows alerts and navigates, so it is posted to the main thread.
                // This method returns as soon as it is posted, before LoginCompleted finishes.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () => {
            
                    await LoginCompleted(results);
                });
            }
            else
            {
                // A null result only clears the running flag; no message is shown.
                this.IsRunning = false;
            }
        }

    }
}
