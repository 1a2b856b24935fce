/*
 * Holds the signed-in session for the app and drives login, logout, registration and unlock
 * requests. Network work goes to a ServerAuthenticationService created on first use. When that
 * server reports NotConnected or Exception, Login falls back to the user row cached in the local
 * database, which allows sign-in for 30 days after the last server login. The outcome of each
 * Login, failures included, is kept in _LoginResults, which IsLoggedIn, CurrentUser, GetAuthToken
 * and IsTokenValid all read, and is sent out as LoginCompletedMessage. LogOut clears it, routes to
 * the login page and sends LogoutCompletedMessage.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Security;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Services.Routing;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Splat;

namespace IxnoTo.EltaNix.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        #region Properties

        /// <summary>
        /// Last value produced by Login or assigned through LoginResults; null before any login and
        /// after LogOut. The read-only members below derive their answers from it.
        /// </summary>
        private LoginResults _LoginResults;
        /// <summary>
        /// Filled on first use by the Server property and then reused, so every call from this
        /// instance shares one ServerAuthenticationService and its HttpClient.
        /// </summary>
        private ServerAuthenticationService _ServerService;
        private IDatabaseConnection _Database;
        private IHttpClient _HttpClient;
        private readonly IAnalyticsService _AnalyticsService;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only the database, HTTP client and analytics service are injected; the routing service
        /// is looked up through Splat at logout time.
        /// </summary>
        public AuthenticationService(IDatabaseConnection database, IHttpClient httpClient, IAnalyticsService analyticsService)
        {
            _Database = database;
            _HttpClient = httpClient;
            _AnalyticsService = analyticsService;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Logged in means the stored result carries a user whose UserUID is positive; the failure
        /// results built in Login set no User, so they count as logged out.
        /// </summary>
        public bool IsLoggedIn()
        {
            // A null anywhere in the chain makes the lifted comparison false, so a missing result
            // or user gives false rather than throwing.
            if (_LoginResults?.User?.UserUID > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The setter replaces the session without sending LoginCompletedMessage or giving the HTTP
        /// client a token.
        /// </summary>
        public LoginResults LoginResults
        {
            get { return _LoginResults; }
            set
            {
                _LoginResults = value;
            }
        }

        public CurrentUser CurrentUser
        {
            get
            {
                if (_LoginResults != null)
                {
                    return _LoginResults.User;
                }
                else
                {
                    return null;
                }
            }
        }

        #region Service

        private ServerAuthenticationService Server
        {
            get
            {
                if (_ServerService == null)
                {
                    _ServerService = new ServerAuthenticationService();
                }

                return _ServerService;
            }
        }

        #endregion Service

        #region Logout

        /// <summary>
        /// The session is cleared first, so anything reacting to the navigation or the message sees
        /// a logged-out state. BeginInvokeOnMainThread queues the redirect without waiting, so
        /// LogoutCompletedMessage can go out before the login page is shown; the method returns
        /// true on every call.
        /// </summary>
        public async Task<bool> LogOut()
        {
            _LoginResults = null;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                RedirectToLogin();
            });

            WeakReferenceMessenger.Default.Send(new LogoutCompletedMessage());

            return true;
        }

        private void RedirectToLogin()
        {
            // Resolved from the Splat locator on each call rather than injected.
            var routingService = Locator.Current.GetService<IRoutingService>();
            routingService.NavigateTo("LoginPage", root: true).ContinueWith(x =>
            {
            });
        }

        #endregion Logout

        #region Login

        public async Task<ConnectionTestResults> TestConnection(CancellationToken token)
        {
            return await Server.TestConnection(token);
        }

        public async Task<LoginResults> Login(CancellationToken token, CredentialModel credentials)
        {
            // The device fields, UserUID, SyncID and DeviceTime set below are written to the
            // object Clone returns, and that object is what gets sent.
            credentials = credentials.Clone();

            LoginResults result;

            // For biometric sign-in, UserUID and SyncID come from the cached user with this domain
            // and user name; with no cached user they become 0 and Guid.Empty.
            if (credentials.IsBiometric)
            {
                var user = UserFactory.GetForDomainAndUser(_Database, credentials.DomainName, credentials.UserName);
                credentials.UserUID = user?.UserUID ?? 0;
                credentials.SyncID = user?.SyncID ?? Guid.Empty;
            }

            // The device clock is sent as UTC ticks.
            credentials.DeviceTime = DateTime.UtcNow.Ticks;
            result = await Server.Login(token, credentials, _Database);

            // Only NotConnected and Exception start the offline path; other statuses, such as
            // InvalidUserName after a 401, are returned as the server gave them.
            if (result.Status == LoginResults.SignInStatus.NotConnected ||
                result.Status == LoginResults.SignInStatus.Exception)
            {
                User user = UserFactory.GetForDomainAndUser(_Database, credentials.DomainName, credentials.UserName);

                if (user?.UserUID > 0)
                {
                    // Biometric sign-in skips the password check; otherwise IsPassword is checked
                    // against the row that the last server login stored with SetPassword.
                    if (user.IsPassword(credentials.Password) || credentials.IsBiometric)
                    {
                        // The local login window is 30 days: a last server login 29 days ago
                        // passes, while one 31 days ago yields LocalCredentialsExpired.
                        var lastPassword = DateTime.UtcNow.AddDays(-30);

                        if (user.LastServerLoginDate > lastPassword)
                        {
                            // IsLocalAuthentication marks results made without the server; the
                            // token and sync steps that follow a server success do not run for
                            // them.
                            result = new LoginResults() { Status = LoginResults.SignInStatus.Success, IsLocalAuthentication = true };

                            result.User = new CurrentUser(user);

                            // The token cached on the user row takes priority. Only if it is blank
                            // are the token and refresh token copied from the stored current-user
                            // row; with neither, the CurrentUser row is not updated.
                            if (!string.IsNullOrWhiteSpace(user.Token))
                            {
                                result.User.Token = user.Token;
                                _Database.Connection.Update(result.User);
                            }
                            else
                            {
                                var currentUser = CurrentUserFactory.GetCurrentUser(_Database);

                                if (currentUser != null)
                                {
                                    result.User.Token = currentUser.Token;
                                    result.User.RefreshToken = currentUser.RefreshToken;
                                    _Database.Connection.Update(result.User);
                                }
                            }

                            user.LastLoginDate = DateTime.UtcNow;

                            _Database.Connection.Update(user);

                            // Falls back to an empty MobileSupport, so a local success never
                            // returns a null Support.
                            MobileSupport moblileSupport = MobileSupportFactory.GetForEnterprise(_Database, user.EnterpriseUID);

                            if (moblileSupport != null)
                            {
                                result.Support = moblileSupport;
                            }
                            else
                            {
                                result.Support = new MobileSupport();
                            }
                        }
                        else
                        {
                            result = new LoginResults() { Status = LoginResults.SignInStatus.LocalCredentialsExpired };
                        }
                    }
                    else
                    {
                        result = new LoginResults() { Status = LoginResults.SignInStatus.InvalidPassword };
                    }
                }
                else
                {
                    // With no cached user there is nothing to check against, so even a server
                    // Exception is reported as NotConnected.
                    result = new LoginResults() { Status = LoginResults.SignInStatus.NotConnected };
                }
            }
            else if (result.Status == LoginResults.SignInStatus.Success ||
                     result.Status == LoginResults.SignInStatus.SuccessBiometric)
            {
                // Only server successes give the shared HTTP client a token and schedule a sync
                // for the signed-in user; local successes skip both.
                _HttpClient.SetToken(result.User.Token);
                ServerSyncService.ScheduleSync(result.User.UserUID, result.User.SyncID, null, _HttpClient, _Database, _AnalyticsService);
            }

            if (result.Status == LoginResults.SignInStatus.Success ||
                result.Status == LoginResults.SignInStatus.SuccessBiometric)
            {
                // Session tracking starts after both server and local success; queuing it on the
                // thread pool lets Login return without waiting for it.
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    await SessionManager.Instance.StartTrackSessionAsync(false);
                });
            }

            // WeakReferenceMessenger delivers synchronously and _LoginResults is assigned only
            // afterwards, so a recipient that reads LoginResults during delivery still sees the
            // previous value; the new result travels in the message.
            var message = new LoginCompletedMessage(result);
            WeakReferenceMessenger.Default.Send(message);

            // Stored for every outcome, failures included, replacing the previous session.
            _LoginResults = result;
            return result;
        }

        #endregion Login

        #region Register

        public async Task<RegistrationResults> Register(CancellationToken token, RegisterModel model, RegistrationPhase registrationPhase)
        {
            var result = await Server.Register(token, model, registrationPhase, _Database);

            return result;
        }

        #endregion Register

        /// <summary>
        /// Returns the current token only while its JWT expiry lies in the future, and on that path
        /// it also hands the token to the shared HTTP client. No session, a blank token or an
        /// expired token all give null.
        /// </summary>
        public string GetAuthToken()
        {
            string token = null;

            if (_LoginResults != null)
            {
                token = _LoginResults.User?.Token;

                if (!string.IsNullOrWhiteSpace(token))
                {
                    var handler = new JwtSecurityTokenHandler();
                    // ReadToken only parses the JWT; ValidTo is its expiry in UTC, which is why it
                    // is compared with UtcNow.
                    var jwtToken = handler.ReadToken(token);

                    if (jwtToken.ValidTo > DateTime.UtcNow)
                    {
                        _HttpClient.SetToken(token);

                        return token;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies the same expiry test as GetAuthToken but leaves the HTTP client untouched.
        /// </summary>
        public bool IsTokenValid()
        {
            if (_LoginResults != null)
            {
                var token = _LoginResults.User?.Token;

                if (!string.IsNullOrWhiteSpace(token))
                {
                    var handler = new JwtSecurityTokenHandler();
                    var jwtToken = handler.ReadToken(token);

                    return jwtToken.ValidTo > DateTime.UtcNow;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Forwards to the server; the unlock flow keeps no state in this class.
        /// </summary>
        public async Task<UnlockRequestResult> UnlockRequest(CancellationToken token, UnlockRequest request)
        {
            return await Server.SubmitUnlockRequest(token, request, _Database);
        }
    }
}
