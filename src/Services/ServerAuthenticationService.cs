/*
 * Performs the HTTP calls behind sign-in, account unlock, registration and the connection ping,
 * posting JSON to MobileAuth endpoints relative to the configured base address and mapping HTTP
 * outcomes to status values. Login and SubmitUnlockRequest first check device connectivity and
 * return a not-connected status without sending anything when the device is offline. A successful
 * Login writes the server's answer into the local database as user, enterprise, support and
 * current-user rows, which AuthenticationService later reads for offline sign-in; Register
 * likewise caches a returned enterprise. Caught exceptions are tracked and turned into status
 * values.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using Microsoft.Extensions.DependencyInjection;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services.Database;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace IxnoTo.EltaNix.Services
{
    public class ServerAuthenticationService
    {
        #region Properties

        /// <summary>
        /// Built on first use with a 10-second timeout and then reused for every call on this
        /// instance; the base address is read from SystemConfiguration only at that moment.
        /// </summary>
        private HttpClient _HTTPClient;
        private HttpClient Client
        {
            get
            {
                if (_HTTPClient == null)
                {
                    _HTTPClient = new HttpClient();
                    _HTTPClient.BaseAddress = new Uri(SystemConfiguration.GetURIEndPoint);
                    _HTTPClient.Timeout = TimeSpan.FromSeconds(10);
                }

                return _HTTPClient;
            }
        }

        #endregion Properties

        /// <summary>
        /// Sends the credentials together with device details. When the body carries a positive
        /// UserUID, the returned data is cached locally and returned; otherwise the result holds
        /// only a status.
        /// </summary>
        public async Task<LoginResults> Login(CancellationToken token, CredentialModel credentials, IDatabaseConnection database)
        {
            LoginResults results = null;

            NetworkAccess current;

            // If reading connectivity throws, the request is attempted as though the device were
            // online; Unknown is treated the same way.
            try
            {
                current = Connectivity.NetworkAccess;
            }
            catch (Exception ex)
            {
                current = NetworkAccess.Internet;
            }

            if (current == NetworkAccess.Internet ||
                current == NetworkAccess.ConstrainedInternet ||
                current == NetworkAccess.Unknown)
            {
                try
                {
                    // The app build number travels as CodeVersion; if Convert cannot turn it into
                    // a decimal, the catch below reports the attempt as Exception.
                    decimal element = Convert.ToDecimal(Locator.Current.GetService<IAppVersionAndBuild>().GetBuildNumber());

                    // The device row is created once with a fresh Guid and then persisted, so
                    // later logins send the same DeviceUUID.
                    var deviceInformation = DeviceInformationFactory.GetDeviceInformation(database);

                    if (deviceInformation == null)
                    {
                        deviceInformation = new DeviceInformation() { DeviceUUID = Guid.NewGuid() };
                        database.Connection.Insert(deviceInformation);
                    }

                    credentials.DeviceIdiom = DeviceInfo.Idiom.ToString();
                    credentials.DeviceManufacturer = DeviceInfo.Manufacturer;
                    credentials.DeviceModel = DeviceInfo.Model;
                    credentials.DeviceName = DeviceInfo.Name;
                    credentials.DevicePlatform = DeviceInfo.Platform.ToString();
                    credentials.DeviceType = (int)DeviceInfo.DeviceType;
                    credentials.DeviceVersion = DeviceInfo.VersionString;
                    credentials.DeviceUUID = deviceInformation.DeviceUUID;
                    credentials.CodeVersion = element;

                    string valuestring = JsonConvert.SerializeObject(credentials);

                    var content = new StringContent(valuestring, Encoding.UTF8, "application/json");
                    // Cancellation through the token, or the 10-second client timeout, throws here
                    // and ends in the catch as Exception.
                    var response = await Client.PostAsync("MobileAuth/Authenticate", content, token);

                    if (response.IsSuccessStatusCode)
                    {
                        string responsestring = await response.Content.ReadAsStringAsync();
                        var loginresult = JsonConvert.DeserializeObject<LoginResults>(responsestring);

                        // Success is judged by a positive UserUID in the body, not by the HTTP
                        // status alone; a 2xx response without one passes the server's own Status
                        // back.
                        if (loginresult?.User?.UserUID > 0)
                        {
                            results = loginresult;

                            bool newuser = false;
                            // Cache Local User
                            User user = UserFactory.GetForSyncID(database, loginresult.User.SyncID);

                            // The cached user is matched by SyncID. UserUID, SyncID and
                            // EnterpriseUID are set only when a new row is created, while the
                            // fields below are refreshed on every server login.
                            if (!(user?.UserUID > 0))
                            {
                                user = new User();
                                user.UserUID = loginresult.User.UserUID;
                                user.SyncID = loginresult.User.SyncID;
                                user.EnterpriseUID = loginresult.User.EnterpriseUID;
                                newuser = true;
                            }

                            user.FirstName = loginresult.User.FirstName;
                            user.LastName = loginresult.User.LastName;
                            // Password is cleared before SetPassword; this row is what the offline
                            // branch of AuthenticationService.Login checks with IsPassword.
                            user.Password = null;
                            user.DomainName = credentials.DomainName;
                            user.UserName = credentials.UserName;
                            user.LastLoginDate = DateTime.UtcNow;
                            user.EnterpriseName = loginresult.User.EnterpriseName;
                            user.WorkerUID = loginresult.User.WorkerUID;
                            user.Disciplines = loginresult.User.Disciplines;
                            user.LastLoginDate = DateTime.UtcNow;
                            // This stamp starts the 30-day window that AuthenticationService
                            // allows for offline sign-in.
                            user.LastServerLoginDate = DateTime.UtcNow;
                            user.Token = loginresult.User.Token;
                            user.SetPassword(credentials.Password);

                            if (newuser)
                            {
                                database.Connection.Insert(user);
                            }
                            else
                            {
                                database.Connection.Update(user);
                            }

                            // The returned user is stamped with the domain and user name that were
                            // typed in, so the stored current-user row carries them too.
                            results.User.DomainName = credentials.DomainName;
                            results.User.UserName = credentials.UserName;

                            // Enterprise and support rows are updated when a local match with a
                            // positive Id exists, and inserted otherwise.
                            if (results?.Enterprise != null)
                            {
                                if (EnterpriseFactory.GetEnterprise(database, results.Enterprise.EnterpriseUID)?.Id > 0)
                                {
                                    database.Connection.Update(results.Enterprise);
                                }
                                else
                                {
                                    database.Connection.Insert(results.Enterprise);
                                }
                            }

                            if (results?.Support != null)
                            {
                                if (MobileSupportFactory.GetForEnterprise(database, results.Support.Id)?.Id > 0)
                                {
                                    database.Connection.Update(results.Support);
                                }
                                else
                                {
                                    database.Connection.Insert(results.Support);
                                }
                            }

                            // The current-user row is updated when one already exists, and
                            // inserted otherwise.
                            if (CurrentUserFactory.GetCurrentUser(database) != null)
                            {
                                database.Connection.Update(results.User);
                            }
                            else
                            {
                                database.Connection.Insert(results.User);
                            }
                        }
                        else
                        {
                            results = new LoginResults() { Status = loginresult.Status };
                        }
                    }
                    else
                    {
                        // A 401 maps to InvalidUserName, which AuthenticationService returns
                        // unchanged; any other failure code maps to Exception, which makes it try
                        // the cached user.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            results = new LoginResults() { Status = LoginResults.SignInStatus.InvalidUserName };
                        }
                        else
                        {
                            results = new LoginResults() { Status = LoginResults.SignInStatus.Exception };
                        }
                    }
                }
                catch (Exception E)
                {
                    // Any thrown error, including cancellation and timeout, is tracked and
                    // reported as Exception.
                    results = new LoginResults() { Status = LoginResults.SignInStatus.Exception };
                    ExceptionHandler.TrackError(E);
                }
            }
            else
            {
                results = new LoginResults() { Status = LoginResults.SignInStatus.NotConnected };
            }

            return results;
        }

        /// <summary>
        /// Posts one step of the unlock or password-reset flow; Mode picks the endpoint, and on
        /// success the deserialized body is returned as is.
        /// </summary>
        public async Task<UnlockRequestResult> SubmitUnlockRequest(CancellationToken token, UnlockRequest credentials, IDatabaseConnection database)
        {
            UnlockRequestResult result = null;

            NetworkAccess current;

            try
            {
                current = Connectivity.NetworkAccess;
            }
            catch (Exception ex)
            {
                current = NetworkAccess.Internet;
            }

            // Uses the same connectivity rule as Login: Unknown, or a failed connectivity read,
            // still attempts the request.
            if (current == NetworkAccess.Internet ||
                current == NetworkAccess.ConstrainedInternet ||
                current == NetworkAccess.Unknown)
            {
                try
                {
                    string valuestring = JsonConvert.SerializeObject(credentials);

                    var content = new StringContent(valuestring, Encoding.UTF8, "application/json");
                    string endpoint = "";

                    switch (credentials.Mode)
                    {
                        case UnlockRequest.Modes.Credentials:
                            endpoint = "MobileAuth/UnlockRequest";
                            break;

                        case UnlockRequest.Modes.Method:
                            endpoint = "MobileAuth/UnlockRequestSubmit";
                            break;

                        case UnlockRequest.Modes.Code:
                            endpoint = "MobileAuth/UnlockRequestSubmitCode";
                            break;

                        case UnlockRequest.Modes.Password:
                            endpoint = "MobileAuth/PasswordResetUpdatePassword";
                            break;
                    }

                    var response = await Client.PostAsync(endpoint, content, token);

                    if (response.IsSuccessStatusCode)
                    {
                        string responsestring = await response.Content.ReadAsStringAsync();
                        var unlockResult = JsonConvert.DeserializeObject<UnlockRequestResult>(responsestring);
                        result = unlockResult;
                    }
                    else
                    {
                        // A 401 becomes InvalidCredentials; every other failure code, thrown error
                        // or offline state is reported as NoConnection.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            result = new UnlockRequestResult() { Status = UnlockRequestResult.UnlockResultStatus.InvalidCredentials };
                        }
                        else
                        {
                            result = new UnlockRequestResult() { Status = UnlockRequestResult.UnlockResultStatus.NoConnection };
                        }
                    }
                }
                catch (Exception E)
                {
                    ExceptionHandler.TrackError(E);
                    result = new UnlockRequestResult() { Status = UnlockRequestResult.UnlockResultStatus.NoConnection };
                }
            }
            else
            {
                result = new UnlockRequestResult() { Status = UnlockRequestResult.UnlockResultStatus.NoConnection };
            }

            return result;
        }

        /// <summary>
        /// Pings MobileAuth/Ping without a connectivity check. Only a 2xx response sets Success and
        /// a thrown error sets Exception, so any other status code leaves Status at the default of
        /// a new ConnectionTestResults.
        /// </summary>
        public async Task<ConnectionTestResults> TestConnection(CancellationToken token)
        {
            ConnectionTestResults results = new ConnectionTestResults();

            try
            {
                string endpoint = "MobileAuth/Ping";
                var response = await Client.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var responsestring = await response.Content.ReadAsStringAsync();
                    results.Status = ConnectionTestResults.ConnectionTestStatus.Success;
                }
            }
            catch (Exception ex)
            {
                results.Status = ConnectionTestResults.ConnectionTestStatus.Exception;
            }

            return results;
        }

        /// <summary>
        /// Posts the model to the endpoint for the given phase and returns the server's result;
        /// unlike Login, it runs without a connectivity check.
        /// </summary>
        public async Task<RegistrationResults> Register(CancellationToken token, RegisterModel model, RegistrationPhase registrationPhase, IDatabaseConnection database)
        {
            RegistrationResults result = null;

            try
            {
                string endpoint = null;

                switch (registrationPhase)
                {
                    case RegistrationPhase.Credentials:
                        endpoint = "MobileAuth/RegisterValidateAccessCodeAndRegistrationID";
                        break;

                    case RegistrationPhase.UserNameAndPassword:
                        endpoint = "MobileAuth/RegisterValidateUserNameAndPassword";
                        break;

                    case RegistrationPhase.Contact:
                        endpoint = "MobileAuth/RegisterUpdateContact";
                        break;

                    case RegistrationPhase.TermsOfUse:
                        endpoint = "MobileAuth/RegisterUpdateTermsOfUse";
                        break;

                    case RegistrationPhase.Completion:
                        endpoint = "MobileAuth/RegisterCompletion";
                        break;
                }

                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                var response = await Client.PostAsync(endpoint, content, token);

                if (response.IsSuccessStatusCode)
                {
                    var resultString = await response.Content.ReadAsStringAsync();
                    result = JsonConvert.DeserializeObject<RegistrationResults>(resultString);

                    // The enterprise is cached only when the server returns one with a positive
                    // EnterpriseUID; here the local match is tested on EnterpriseUID rather than
                    // Id.
                    if (result != null && result.Enterprise?.EnterpriseUID > 0)
                    {
                        if (EnterpriseFactory.GetEnterprise(database, result.Enterprise.EnterpriseUID)?.EnterpriseUID > 0)
                        {
                            database.Connection.Update(result.Enterprise);
                        }
                        else
                        {
                            database.Connection.Insert(result.Enterprise);
                        }
                    }

                    // The password, domain and user name are copied from the model onto the
                    // result, so the caller gets them back together with the status.
                    result.Password = model.Password1;
                    result.DomainName = model.DomainName;
                    result.UserName = model.UserName;
                }
                else
                {
                    // Non-success codes become ServerConnectionFailed, while thrown errors are
                    // tracked and become Exception.
                    result = new RegistrationResults()
                    {
                        Status = RegistrationResults.RegistrationStatus.ServerConnectionFailed
                    };
                }
            }
            catch (Exception E)
            {
                ExceptionHandler.TrackError(E);
                result = new RegistrationResults()
                {
                    Status = RegistrationResults.RegistrationStatus.Exception
                };
            }

            return result;
        }
    }
}
