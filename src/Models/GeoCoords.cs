/*
 * One location reading of the device, where Accuracy may be absent. IsEnabled and HasPermissions
 * start true, so a new reading counts as enabled and permitted until they are set false.
 */
namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// A GPS reading of the device.
    /// </summary>
    public class GeoCoords
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool HasPermissions { get; set; } = true;
    }
}
