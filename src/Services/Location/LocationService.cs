using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models;

namespace IxnoTo.EltaNix.Services.Location
{
    /// <summary>
    /// The device's location, read through LocationHelper.
    /// </summary>
    public class LocationService : ILocationService
    {
        /// <summary>
        /// Gets the best reading near the client's addresses.
        /// </summary>
        public Task<GeoCoords> GetGeoCoordinatesAsync(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance, CancellationToken cancellationToken)
        {
            // Forwards unchanged to LocationHelper; quickCheck, maxDistance and cancellation are
            // handled there.
            return LocationHelper.GetGeoCoordinatesAsync(quickCheck, clientUID, enterpriseUID, maxDistance, cancellationToken);
        }

        /// <summary>
        /// Determines whether the app may use the location.
        /// </summary>
        public Task<bool> IsLocationEnabled(CancellationToken cancellationToken)
        {
            // Forwards to LocationHelper, which decides what counts as enabled.
            return LocationHelper.IsLocationEnabled(cancellationToken);
        }

        /// <summary>
        /// Opens the device's location settings.
        /// </summary>
        public void OpenSettings()
        {
            // Opens this app's page in the system settings, where location permission can be
            // granted.
            AppInfo.ShowSettingsUI();
        }
    }
}
