/*
 * Returns the app's current version and build strings as recorded by MAUI's
 * VersionTracking.Default.
 */
using IxnoTo.EltaNix.Services;

namespace IxnoTo.EltaNix.Services
{
    internal class AppVersionAndBuild : IAppVersionAndBuild
    {
        public string GetBuildNumber()
        {
            return VersionTracking.Default.CurrentBuild;
        }

        public string GetVersionNumber()
        {
            return VersionTracking.Default.CurrentVersion;
        }
    }
}
