/*
 * Lists device orientations; Undefined is zero, the default.
 */
namespace IxnoTo.EltaNix.Services
{
	public enum DeviceOrientation
	{
		Undefined,
		Landscape,
		Portrait
	}
}
