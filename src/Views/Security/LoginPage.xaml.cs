/*
 * Code-behind for a login screen that binds a LoginViewModel and hands the work of signing in,
 * checking location services, checking biometric status and navigating to it. Each time the page
 * appears it builds a fresh view model, rebinds it, forces portrait orientation and moves focus to
 * the first empty credential field. Password login runs on a thread-pool thread, while the
 * biometric button runs a fingerprint or face prompt through Plugin.Fingerprint and reports the
 * result in an alert.
 */
using IxnoTo.EltaNix.Common.Behaviors;
using IxnoTo.EltaNix.Security.ViewModels;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Common.Utilities;
using System.Threading;
using System.Runtime.Versioning;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace IxnoTo.EltaNix.Views.Security;

public partial class LoginPage : ContentPage
{
	/// <summary>
	/// Built with null arguments so bindings have a target from construction; OnAppearing replaces
	/// it on every appearance.
	/// </summary>
	internal LoginViewModel _ViewModel { get; set; } = new LoginViewModel(null, null, null, null);
	private bool _CheckedLocationServices;
	private CancellationTokenSource _cancel;

    public LoginPage()
	{
		InitializeComponent();
		BindingContext = _ViewModel;
		pnlContent.SizeChanged += PnlContent_SizeChanged;
	}

    private void PnlContent_SizeChanged(object sender, EventArgs e)
    {
        // Makes the scroll view re-measure when its content changes size, so the scrollable extent
        // follows the content.
        pnlScrollView?.InvalidateMeasure();
    }

    public void Dispose()
    {
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back button, so the user cannot navigate back from
        // this page.
        return true;
    }
    private void cmdLogin_Clicked(object sender, EventArgs e)
    {
        // Set on the UI thread before queuing, so the busy state shows immediately.
        _ViewModel.IsRunning = true;

        try
        {
            // The catch covers only a failure to queue; ExecuteLogin runs later on a worker
            // thread, outside this try.
            System.Threading.ThreadPool.QueueUserWorkItem(x => { ExecuteLogin(); });
        }
        catch
        {
            _ViewModel.IsRunning = false;
            DisplayAlert("Login", "Connection to the server was not successful.  Make sure you have an internet connection and try again.", "Close");
        }
    }

    private async void cmdLoginBiometric_Clicked(object sender, EventArgs e)
    {
        // check if biometric authentication is available and/or configured on the device
        // best to run preliminary checks before making a user wait for an actual authentication attempt
        var isBiometricAvailable = await CrossFingerprint.Current.IsAvailableAsync();

        // Checking availability first avoids opening a prompt that cannot succeed.
        if (!isBiometricAvailable)
        {
            await DisplayAlert("Error", "Biometric authentication is not available or is not configured.", "OK");
            return;
        }

        // configure the pop-up message
        var dialogConfig = new AuthenticationRequestConfiguration(
            "Authentication",
            "Authenticate access to your personal data");

        // check if authentication request was successful
        var authResult = await CrossFingerprint.Current.AuthenticateAsync(dialogConfig);

        // A successful result only shows an alert here; it does not call StartLogin.
        if (authResult.Authenticated)
        {
            await DisplayAlert("Success", "Authentication succeeded", "OK");
        }
        else
        {
            await DisplayAlert("Error", "Authentication failed", "OK");
            return;
        }
    }

    #region "Methods"

    private void ExecuteLogin()
    {
        _ViewModel.StartLogin(false).ContinueWith(x =>
        {
        });
    }
    #endregion

    private async void cmdRegister_Clicked(object sender, EventArgs e)
    {
        await _ViewModel.Redirect("RegisterPage");
    }

    private async void cmdResetPassword_Clicked(object sender, EventArgs e)
    {
        await _ViewModel.Redirect("PasswordRecoveryPage");
    }

    protected override async void OnAppearing()
    {
        // A new instance drops state from earlier visits, and BindingContext must be reassigned
        // because bindings still point at the old instance.
        _ViewModel = new LoginViewModel(null, null, null, null);
        BindingContext = _ViewModel;
        base.OnAppearing();

        DeviceOrientationService service = new DeviceOrientationService();
        service.ForceOrientation(DeviceOrientation.Portrait);

        _ViewModel.CheckIfBiometricAuthIsEnabled();
    
        try
        {

            // The flag is set before the await, so the location check runs once per page instance,
            // even if the page appears again while the check is pending.
            if (!_CheckedLocationServices)
                {
                    _CheckedLocationServices = true;
                    //make sure the location services are enabled
                    await _ViewModel.CheckLocationServices();
                }

                // Focus goes to the first blank field in order: domain, user name, password. For
                // example, with a domain filled in and the user name blank, the user name box gets
                // focus.
                if (string.IsNullOrWhiteSpace(_ViewModel.Credentials.DomainName))
                {
                    txtDomainName.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_ViewModel.Credentials.UserName))
                {
                    txtUserName.Focus();
                    return;
                }

                txtPassword.Focus();
            
        
        }
        catch(Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
    }

    private async Task AuthenticateAsync(string reason, string cancel = null, string fallback = null, string tooFast = null)
    {
        // A new source is created on each call, and the field now refers to it instead of the
        // earlier one.
        _cancel = new CancellationTokenSource();
        var request = new AuthenticationRequestConfiguration("My App", reason)
        {
            CancelTitle = cancel,
            FallbackTitle = fallback,
            AllowAlternativeAuthentication = true,
            ConfirmationRequired = false
        };

        request.HelpTexts.MovedTooFast = tooFast;

        var result = await CrossFingerprint.Current.AuthenticateAsync(request, _cancel.Token);
        this.SetResultAsync(result);
    }

    private void SetResultAsync(FingerprintAuthenticationResult result)
    {
    }

    protected override void OnDisappearing()
    {
    }

    private async void cmdCheckConnection_Clicked(object sender, EventArgs e)
    {
        await _ViewModel.Redirect("DiagnosticPage");
    }

    /// <summary>
    /// Biometric status is rechecked whenever the user name changes.
    /// </summary>
    private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
    {
        _ViewModel.CheckIfBiometricAuthIsEnabled();
    }

    private void txtDomainName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Biometric status is also rechecked whenever the domain name changes.
        _ViewModel.CheckIfBiometricAuthIsEnabled();
    }
}
