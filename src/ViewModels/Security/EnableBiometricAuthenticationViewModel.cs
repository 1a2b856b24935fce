/*
 * Lets the user turn biometric sign-in on or off for the account whose sync ID arrives as the "id"
 * navigation query value. Setting id loads that user from the local database and copies its flag
 * into EnableBiometricAuthentication. Update writes the flag back when someone is logged in.
 * Otherwise it shows a message, sets LoginViewModel's flag to enable biometrics after the next
 * login, and closes the modal.
 */
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Security.ViewModels;
using System;
using Microsoft.Maui.Controls;
using IxnoTo.EltaNix.Common.Utilities;
using Microsoft.AppCenter.Analytics;
using IxnoTo.EltaNix.Common;

namespace IxnoTo.EltaNix.ViewModels.Security
{
    [QueryProperty(
        name: "id",
        queryId: "id"
    )]
    public class EnableBiometricAuthenticationViewModel : BaseViewModel
    {
        private User _User;
        private string _SyncID;
        public string id 
        { 
            set
            {
                _SyncID = value;
                // new Guid throws if the text is not a GUID. When no user matches, the switch
                // keeps its previous value.
                _User = UserFactory.GetForSyncID(Database, new Guid(_SyncID));
                if(_User != null)
                {
                    EnableBiometricAuthentication = _User.EnableBiometricAuthentication;
                }
                OnPropertyChanged(nameof(EnableBiometricAuthentication));
            }
            get =>  _SyncID; 
        }
        public bool EnableBiometricAuthentication { get; set; }

        public EnableBiometricAuthenticationViewModel() : base()
        {
            
        }

        public void Update()
        {
            if(AuthenticationService.IsLoggedIn())
            {
                // Requires that id matched a user, since _User is used directly.
                _User.EnableBiometricAuthentication = EnableBiometricAuthentication;
                Database.Connection.Update(_User);
            }
            else
            {
                // The login flag is set and the modal closed only after the message task
                // completes. The switch value is not stored in this branch.
                AlertService.ShowMessage("Face ID authentication will be enabled after you login with a password.", "Biometric Authentication")
                    .ContinueWith(x =>
                    {
                        LoginViewModel.EnableBiometricAfterLogin = true;
                        RoutingService.GoBackModal();
                    });
            }
        }
    }
}
