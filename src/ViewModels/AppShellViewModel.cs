/*
 * Backs the app shell's menu with logout and employee-portal commands, plus two feature switches
 * read from a MobileSupport instance. OpenPortal asks the server for a portal token for the
 * current user and device, then opens the portal in the browser; when a token is issued, the user
 * is signed in through it. Refresh re-raises every property so the switches follow a replaced
 * Support.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using Splat;

namespace IxnoTo.EltaNix.ViewModels
{
    class AppShellViewModel : BaseViewModel
    {
        #region Fields
        #endregion

        #region Constructor
        internal AppShellViewModel()
        {
            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each read builds a new Command; the task returned by Logout is not awaited by the
        /// command.
        /// </summary>
        public System.Windows.Input.ICommand ExecuteLogout => new Command(() => Logout());

        public System.Windows.Input.ICommand ExecuteEmployeePortal => new Command(() => OpenPortal());
        /// <summary>
        /// Starts as a default MobileSupport. The two flags below change only when this is replaced
        /// and Refresh is called.
        /// </summary>
        public MobileSupport Support { get; set; } = new MobileSupport();
        public bool AllowAutoSchedule
        {
            get
            {
                return Support.AutoSchedule;
            }
        }
        public bool StartAnyClient
        {
            get
            {
                return Support.StartAnyClient;
            }
        }
        #endregion

        internal void Refresh()
        {
            // A null property name tells bindings that all properties changed.
            OnPropertyChanged(null);
        }
        public async Task<bool> Logout()
        {
            return await Locator.Current.GetService<IAuthenticationService>().LogOut();
        }
        async Task<bool> OpenPortal()
        {
            bool retval = true;

            try
            {
                CancellationTokenSource tokenSource = new();
                CancellationToken cancellationToken = tokenSource.Token;
                IAuthenticationService authenticationService = Locator.Current.GetService<IAuthenticationService>();
                IDatabaseConnection connection = Locator.Current.GetService<IDatabaseConnection>();
                IHttpClient client = Locator.Current.GetService<IHttpClient>();
                var deviceInformation = DeviceInformationFactory.GetDeviceInformation(connection);
                GeneratePortalTokenModel model = new GeneratePortalTokenModel();
                model.UserUID = authenticationService.CurrentUser.UserUID;
                model.Application = "YOUR-PORTAL-APPLICATION-ID";
                // The domain is upper-cased, and the same value is used in the portal URL below.
                model.DomainName = authenticationService.CurrentUser.DomainName.ToUpper();
                model.UserName = authenticationService.CurrentUser.UserName;
                model.DeviceUUID = deviceInformation.DeviceUUID;
                MobilePortalToken token = await ServerSyncService.GetMobilePortalToken(cancellationToken, model, connection, client, authenticationService.CurrentUser);
                string url = global::IxnoTo.EltaNix.Common.SystemConfiguration.GetPortalURL;
                // A null token, or one whose UID is zero or less, falls back to the plain portal
                // URL with no automatic sign-in. Otherwise the URL carries the domain, followed by
                // the UID, Token1 and Token2 joined by asterisks.
                if(token?.MobilePortalTokenUID > 0)
                {
                    BrowserLaunchOptions launchOptions = new BrowserLaunchOptions();
                    launchOptions.LaunchMode = BrowserLaunchMode.SystemPreferred;
                    launchOptions.TitleMode = BrowserTitleMode.Hide;
                    await Launcher.OpenAsync($"{url}/auth/mobileportal/{model.DomainName}/{token.MobilePortalTokenUID}*{token.Token1}*{token.Token2}");
                }
                else
                {
                    await Launcher.OpenAsync(url);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a null current user, is reported here, and the method
                // still returns true.
                ExceptionHandler.TrackError(ex);
            }
            return retval;
        }
    }
}
