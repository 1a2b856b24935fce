// Stand-in for the phone itself: where the stand-ins print what a device would show or open,
// and the state that the host (or a test) sets in place of the device's sensors.
namespace Microsoft.Maui
{
    /// <summary>The phone's stand-in: its screen output and its sensors, set by the host or a test.</summary>
    public static class Device
    {
        private static readonly object _Lock = new object();

        /// <summary>Where the lines that a device would show are written (the console unless a test swaps it).</summary>
        public static TextWriter Output { get; set; }

        /// <summary>Raised with each line that a device would show.</summary>
        public static event Action<string> Shown;

        /// <summary>Prints one line saying what the device would show or open.</summary>
        public static void Show(string kind, string text)
        {
            var line = $"[{kind}] {text}";
            lock (_Lock)
            {
                (Output ?? Console.Out).WriteLine(line);
            }
            Shown?.Invoke(line);
        }
    }
}
