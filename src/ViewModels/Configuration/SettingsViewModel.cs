/*
 * Backs the settings page. Two commands open the device configuration page and the biometric setup
 * page, and Initialize decides whether the biometric option is offered. That check needs the
 * device to report biometric support. It then reads the mobile support record for the user's
 * domain and, when that record requires individual consent, the device's own flag.
 */
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Common;
using Plugin.Fingerprint;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxnoTo.EltaNix.ViewModels.Configuration
{
    public class SettingsViewModel : BaseViewModel
    {
         //Commands
        public ICommand DeviceSettingsCommand { get; set; }
        public ICommand FaceIDCommand { get; set; }


        /// <summary>
        /// Constructor, sets up commands for the class
        /// </summary>
        public SettingsViewModel()
        {
            DeviceSettingsCommand = new Command(async () => await DeviceSettings());
            FaceIDCommand = new RelayCommand(FaceID);
        }

        public void Initialize()
        {
            CheckIfBiometricAuthIsEnabled();
        }

        /// <summary>
        /// Stays false until the check sets it. It raises no change of its own, so the check
        /// notifies all properties instead.
        /// </summary>
        public bool AllowBiometricAuthentication { get; set; }

        /// <summary>
        /// Show the device configuration screen
        /// </summary>
        /// <returns></returns>
        public async Task DeviceSettings()
        {
            await RoutingService.NavigateTo("SettingsDeviceConfigurationPage?ismodal=true", false).ContinueWith(x => { });
        }

        public void FaceID()
        {
            // The current user's SyncID is passed as the id query value.
            RoutingService.NavigateTo($"EnableBiometricAuthenticationPage?id={AuthenticationService.CurrentUser.SyncID}", false).ContinueWith(x => { });
        }

        internal void CheckIfBiometricAuthIsEnabled()
        {
            try
            {
                // If biometrics are unavailable, nothing changes and no notification is raised.
                CrossFingerprint.Current.IsAvailableAsync(false).ContinueWith(x => {

                    if (x.Result)
                    {
						var currentSupport = MobileSupportFactory.GetForDomainName(Database, AuthenticationService.CurrentUser.DomainName);
						if (currentSupport != null)
						{
							var deviceInfo = DeviceInformationFactory.GetDeviceInformation(Database);
							// When a support record exists but disallows biometrics, the previous
							// value is kept and not set to false.
							if (currentSupport.AllowBiometricAuth)
							{
								// check the user/device
								if (currentSupport.BiometricRequireIndividualAuth)
								{
									AllowBiometricAuthentication = deviceInfo.EnableBiometricAuth;
								}
								else
								{
									AllowBiometricAuthentication = true;
								}
							}
						}
						else
						{
							// No support record for the domain turns the option off.
							AllowBiometricAuthentication = false;
						}
						OnPropertyChanged(null);
					}
				});
            }
            catch (Exception ex)
            {
				ExceptionHandler.TrackError(ex);
            }

        }
    }
}
