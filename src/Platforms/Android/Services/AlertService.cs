/*
 * Shows alerts from Android code on the MAUI main thread. Error and plain messages appear as
 * CommunityToolkit snackbars, coloured from the app's "Danger" or "Primary" resource. The
 * two-button overload instead uses the main page's DisplayAlert and reports which button was
 * chosen. Each snackbar stays up for DEFAULT_ALERT_SECONDS unless the duration overload gets a
 * positive value, and the Exception and message-box overloads only forward to the string
 * overloads.
 */
using IxnoTo.EltaNix.Common.Utilities;

namespace IxnoTo.EltaNix.Services;
public class AlertService : IAlertService
{
    /// <summary>
    /// Snackbar lifetime in seconds, used whenever a caller gives no positive duration.
    /// </summary>
    private const int DEFAULT_ALERT_SECONDS = 30;

    public AlertService()
    {
    }

    public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
    {
        // All UI work runs inside InvokeOnMainThreadAsync, so these methods can be awaited from
        // any thread.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            object backgroundColor;
            Microsoft.Maui.Graphics.Color background = null;
            // A missing "Danger" resource leaves background null and the snackbar falls back to
            // Firebrick; a resource under that key that is not a Color makes the cast throw.
            if (Application.Current.Resources.TryGetValue("Danger", out backgroundColor))
            {
                background = (Microsoft.Maui.Graphics.Color)backgroundColor;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            var options = new CommunityToolkit.Maui.Core.SnackbarOptions
            {
                BackgroundColor = background ?? Colors.Firebrick,
                TextColor = Colors.White,
                ActionButtonTextColor = Colors.White,
                CornerRadius = new CornerRadius(10),
                Font = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
                ActionButtonFont = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
            };

            var dismissTime = TimeSpan.FromSeconds(DEFAULT_ALERT_SECONDS);
            // buttonText and afterHideCallback are handed to Snackbar.Make as the action button's
            // label and action.
            var snackbar = CommunityToolkit.Maui.Alerts.Snackbar.Make(message, afterHideCallback, buttonText, dismissTime, options);
            await snackbar.Show(cancellationTokenSource.Token);

            return true;
        });
    }

    /// <summary>
    /// Shows only error.Message, so a null error throws before anything is displayed.
    /// </summary>
    public async Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
    {
        await ShowError(error.Message, title, buttonText, afterHideCallback);
    }

    /// <summary>
    /// A duration of 0 selects the 30-second default in the overload below.
    /// </summary>
    public Task ShowMessage(string message, string title)
    {
        return ShowMessage(message, title, 0);
    }

    public async Task ShowMessage(string message, string title, int alertDuration)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var cancellationTokenSource = new CancellationTokenSource();
            object primaryColor;
            Microsoft.Maui.Graphics.Color primary = null;
            if (Application.Current.Resources.TryGetValue("Primary", out primaryColor))
            {
                primary = (Microsoft.Maui.Graphics.Color)primaryColor;
            }

            var options = new CommunityToolkit.Maui.Core.SnackbarOptions
            {
                BackgroundColor = primary ?? Colors.Navy,
                TextColor = Colors.White,
                ActionButtonTextColor = Colors.White,
                CornerRadius = new CornerRadius(10),
                Font = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
                ActionButtonFont = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
            };

            // Only positive durations are used: 5 gives 5 seconds, while 0 or -3 fall back to 30.
            var dismissTime = TimeSpan.FromSeconds((alertDuration > 0) ? alertDuration : DEFAULT_ALERT_SECONDS);
            // Uses a fixed "OK" button with an empty action, so tapping it only dismisses the
            // snackbar.
            var snackbar = CommunityToolkit.Maui.Alerts.Snackbar.Make(message, () => { }, "OK", dismissTime, options);
            await snackbar.Show(cancellationTokenSource.Token);

            return true;
        });
    }

    public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var cancellationTokenSource = new CancellationTokenSource();
            object primaryColor;
            Microsoft.Maui.Graphics.Color primary = null;
            if (Application.Current.Resources.TryGetValue("Primary", out primaryColor))
            {
                primary = (Microsoft.Maui.Graphics.Color)primaryColor;
            }

            var options = new CommunityToolkit.Maui.Core.SnackbarOptions
            {
                BackgroundColor = primary ?? Colors.Navy,
                TextColor = Colors.White,
                ActionButtonTextColor = Colors.White,
                CornerRadius = new CornerRadius(10),
                Font = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
                ActionButtonFont = Microsoft.Maui.Font.OfSize("OpenSansRegular", 14),
            };

            var dismissTime = TimeSpan.FromSeconds(DEFAULT_ALERT_SECONDS);
            var snackbar = CommunityToolkit.Maui.Alerts.Snackbar.Make(message, afterHideCallback, buttonText, dismissTime, options);
            await snackbar.Show(cancellationTokenSource.Token);

            return true;
        });
    }

    /// <summary>
    /// Unlike the snackbar overloads, this shows a modal two-button dialog on App.Current.MainPage.
    /// The result is true when the confirm button is chosen, and afterHideCallback, if not null,
    /// receives it before it is returned.
    /// </summary>
    public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
    {
        return await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var result = await App.Current.MainPage.DisplayAlert(title, message, buttonConfirmText, buttonCancelText);
            if (afterHideCallback != null)
                afterHideCallback(result);
            return result;
        });
    }
    /// <summary>
    /// Goes through the two-argument ShowMessage, so the box is an "OK" snackbar with the default
    /// 30-second lifetime.
    /// </summary>
    public async Task ShowMessageBox(string message, string title)
    {
        await ShowMessage(message, title);
    }
}
