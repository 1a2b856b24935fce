namespace IxnoTo.EltaNix.Common
{
    /// <summary>
    /// Values shared across the app: the row colours, the sync state and the terms of use.
    /// </summary>
    public static class Definitions
    {
        public static readonly Color Black = Colors.Black;
        public static readonly Color DarkGray = Colors.DarkGray;
        public static readonly Color DarkGreen = Colors.DarkGreen;
        public static readonly Color LightBlue = Colors.LightBlue;
        public static readonly Color LightGray = Colors.LightGray;
        public static readonly Color Navy = Colors.Navy;
        public static readonly Color Orange = Colors.Orange;
        public static readonly Color White = Colors.White;
        public static readonly Color WhiteSmoke = Colors.WhiteSmoke;

        /// <summary>
        /// True while a sync with the server is running.
        /// </summary>
        public static bool IsSyncing { get; set; }

        /// <summary>
        /// The terms of use that a new user accepts when registering.
        /// </summary>
        public static string TermsOfUse { get; } =
            "Ascend is provided by your agency for recording the care you give. " +
            "You agree to use it only for your own visits, to record times, places and tasks truthfully, " +
            "to keep your credentials to yourself, and to let the app record your location while a visit is started or ended. " +
            "The information you enter is sent to your agency and is handled under its privacy policy.";
    }
}
