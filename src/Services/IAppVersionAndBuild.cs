/*
 * Supplies the app's version number and build number as strings.
 */
namespace IxnoTo.EltaNix.Services
{
	public interface IAppVersionAndBuild
	{
		string GetVersionNumber();
		string GetBuildNumber();
	}
}
