/*
 * Reads the display rotation to report portrait or landscape, and locks or unlocks the current
 * Android activity's orientation. The last requested value is kept in CurrentOrientation.
 */
using Android.App;
using Android.Views;
using Android.Content.PM;
using Android.Runtime;

namespace IxnoTo.EltaNix.Services;

public class DeviceOrientationService : IOrientationHandler
{
    public DeviceOrientation CurrentOrientation { get; set; }

    public DeviceOrientation GetOrientation()
    {
        var display = Android.App.Application.Context
            .GetSystemService(Android.Content.Context.WindowService)
            .JavaCast<IWindowManager>()
            .DefaultDisplay;

        // Rotations of 90 and 270 degrees count as landscape; 0 and 180 count as portrait.
        if (display.Rotation == SurfaceOrientation.Rotation90 || display.Rotation == SurfaceOrientation.Rotation270)
            return DeviceOrientation.Landscape;

        return DeviceOrientation.Portrait;
    }

    public void ForceOrientation(DeviceOrientation orientation)
    {
        // Recorded before the activity check, so the value is kept even when no activity exists to
        // apply it.
        CurrentOrientation = orientation;

        var CurrentActivity = ActivityStateManager.Default.GetCurrentActivity();
        if (CurrentActivity == null)
        {
            return;
        }

        // Any value other than Landscape or Portrait, such as Undefined from AllowAny, sets
        // Unspecified, which lets the system choose again.
        if (orientation == DeviceOrientation.Landscape)
            CurrentActivity.RequestedOrientation = ScreenOrientation.Landscape;
        else if (orientation == DeviceOrientation.Portrait)
            CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
        else
            CurrentActivity.RequestedOrientation = ScreenOrientation.Unspecified;
    }

    public void ForceLandscape()
    {
        ForceOrientation(DeviceOrientation.Landscape);
    }

    public void ForcePortrait()
    {
        ForceOrientation(DeviceOrientation.Portrait);
    }

    public void AllowAny()
    {
        ForceOrientation(DeviceOrientation.Undefined);
    }
}
