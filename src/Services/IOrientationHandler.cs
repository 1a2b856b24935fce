/*
 * Holds the current orientation and can force landscape, portrait, or allow any.
 */
namespace IxnoTo.EltaNix.Services
{
	public interface IOrientationHandler
	{
		DeviceOrientation CurrentOrientation { get; set; }
		void ForceLandscape();
		void ForcePortrait();
		void AllowAny();
	}
}
