using IxnoTo.EltaNix.Models;
using System.Threading;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services.Location
{
    /// <summary>
    /// Interface ILocationService
    /// </summary>
    public interface ILocationService
    {
        /// <summary>
        /// Gets the closest location to the current gps coordinates.
        /// </summary>
        /// <param name="quickCheck">if set to <c>true</c> use [quickCheck].</param>
        /// <param name="clientUID">The client UID.</param>
        /// <param name="enterpriseUID">The enterprise UID.</param>
        /// <param name="maxDistance">The max distance.</param>
        /// <param name="cancellationToken">Cancellation token to cancel when connection is taking too long.</param>
        /// <returns>Task&lt;GeoCoords&gt;.</returns>
        Task<GeoCoords> GetGeoCoordinatesAsync(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether this device is location enabled.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel when connection is taking too long.</param>
        /// <returns></returns>
        Task<bool> IsLocationEnabled(CancellationToken cancellationToken);
		/// <summary>
		/// This is synchronous and takes no cancellation token, unlike the other members. It does
		/// not report whether location was enabled afterwards.
		/// </summary>
		void OpenSettings();
    }
}
