/*
 * Drives the app through a scripted Run command language (gps, tap, set, go, biometric) and checks
 * the settings-related screens against the view models, the local Database, the current Route and
 * the fake server Store. The diagnostics test sets a GPS fix before the connection check, so the
 * status, latitude and map pin all reflect that fix. It then reads a mode change back from three
 * places. The other two tests log in first, because device configuration and biometric enabling
 * belong to a signed-in user.
 */
using System.Reflection;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Security.ViewModels;
using IxnoTo.EltaNix.ViewModels.Diagnostics;
using Microsoft.Maui.Controls.Maps;

namespace IxnoTo.EltaNix.Tests
{
    public class SettingsTests : AppTest
    {
        [Fact]
        public void DiagnosticsTestServerAndGpsAndSwitchTheMode()
        {
            Run("gps 39.9612 -82.9988");
            Run("tap cmdCheckConnection_Clicked");

            var diagnostics = ViewModel<DiagnosticViewModel>();
            Assert.Equal("Connected", diagnostics.AscendServerStatus);
            Assert.Equal("Completed", diagnostics.GPSStatus);
            Assert.Equal("39.9612", diagnostics.GPSLatitude);
            // The map is a private instance field of the current page, so reflection reads it. A
            // single pin at the injected longitude shows the GPS fix reached the map and not only
            // the view model.
            var map = (Map)Shell.CurrentPage.GetType().GetField("_Map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Shell.CurrentPage);
            Assert.Equal(-82.9988, map.Pins.Single().Location.Longitude);

            Run("set ModeCode STAGING_MODE_CODE_PLACEHOLDER");
            Run("tap txtMode_TextChanged");
            Assert.Equal("Staging", diagnostics.CurrentMode);
            // Confirms the mode was stored in the device record and picked up by the system
            // configuration, not just shown on screen.
            Assert.Equal(DeviceInformation.Modes.Staging, DeviceInformationFactory.GetDeviceInformation(Database).Mode);
            Assert.Equal("Staging", SystemConfiguration.GetEnvironmentName);
        }

        [Fact]
        public void DeviceConfigurationIsSavedSentOnSyncAndReachedFromSettings()
        {
            Login();
            // Cancelling device configuration right after login returns to the login page, so a
            // second login is needed before the configuration can be completed.
            Run("tap CancelCommand");
            Assert.Equal("//LoginPage", Route);
            Login();
            Run("set SelectedAssignmentType AssignmentTypes[0]");
            Run("set Device.PhoneNumber 6145550199");
            Run("tap ContinueCommand");
            Assert.Equal("//MainPage", Route);
            Assert.Equal(DeviceInformation.AssignmentTypes.CareGiver, DeviceInformationFactory.GetDeviceInformation(Database).AssignmentType);
            Run("tap SyncCommand");
            // The phone number reaches the server store only after SyncCommand, which proves the
            // saved configuration is sent on sync.
            Assert.Equal("6145550199", (string)Store.Devices.Values.Single()["PhoneNumber"]);

            Run("go SettingsPage");
            Run("tap DeviceSettingsCommand");
            Assert.Equal("//SettingsPage/SettingsDeviceConfigurationPage", Route);
            Run("set Device.Description Jane's work phone");
            Run("tap ContinueCommand");
            Assert.Equal("//SettingsPage", Route);
            Assert.Equal("Jane's work phone", DeviceInformationFactory.GetDeviceInformation(Database).Description);
            Run("tap DeviceSettingsCommand");
            Run("tap CancelCommand");
            Assert.Equal("//SettingsPage", Route);
        }

        [Fact]
        public void BiometricLoginOnceEnabledFromSettings()
        {
            Run("biometric on");
            Login();
            Run("go SettingsPage");
            Run("tap FaceIDCommand");
            Assert.Equal("//SettingsPage/EnableBiometricAuthenticationPage", Route);
            Run("set EnableBiometricAuthentication true");
            Run("tap cmdSave_Clicked");
            Assert.True(UserFactory.GetForDomainAndUser(Database, Domain, UserName).EnableBiometricAuthentication);

            Run("tap ExecuteLogout");
            Assert.True(ViewModel<LoginViewModel>().ShowBiometricAuth);
            Run("tap LoginBiometricCommand");
            Assert.Equal("//DeviceConfigurationPage", Route);
            Assert.Contains("jsmith logged in by biometrics", ServerLog.ToString());

            Run("biometric off");
            Run("tap ExecuteLogout");
            // Run returns the command's output. With biometrics off, the biometric login command
            // is refused and the route stays on the login page.
            Assert.Contains("disabled or hidden", Run("tap LoginBiometricCommand"));
            Assert.Equal("//LoginPage", Route);
        }
    }
}
