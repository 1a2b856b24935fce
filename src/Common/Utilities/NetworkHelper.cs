/*
 * Decides whether the device counts as online: Internet, ConstrainedInternet and Unknown all count
 * as access, while other states do not.
 */
namespace IxnoTo.EltaNix.Common.Utilities
{
    public static class NetworkHelper
    {
        public static bool HasNetworkAccess()
        {
            Microsoft.Maui.Networking.NetworkAccess accessType;
            try
            {
                accessType = Microsoft.Maui.Networking.Connectivity.NetworkAccess;
            }
            catch
            {
                // If reading connectivity throws, network access is assumed, so the method returns
                // true.
                accessType = Microsoft.Maui.Networking.NetworkAccess.Internet;
            }

            return accessType == Microsoft.Maui.Networking.NetworkAccess.Internet
                        || accessType == Microsoft.Maui.Networking.NetworkAccess.ConstrainedInternet
                        || accessType == Microsoft.Maui.Networking.NetworkAccess.Unknown;
        }
    }
}
