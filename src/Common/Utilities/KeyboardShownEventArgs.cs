namespace IxnoTo.EltaNix.Common.Utilities
{
    /// <summary>
    /// KeyboardShownEventArgs: keyboard event Args
    /// </summary>
    public class KeyboardShownEventArgs
    {
        /// <summary>
        /// public KeyboardShownEventArgs
        /// </summary>
        public KeyboardShownEventArgs() { }

        /// <summary>
        /// public KeyboardShownEventArgs
        /// </summary>
        /// <param name="isShown">Whether the keyboard is shown</param>
        public KeyboardShownEventArgs(bool isShown)
        {
            // The parameterless constructor leaves IsShown false, so a "shown" event needs this
            // overload or an explicit IsShown set.
            IsShown = isShown;
        }

        /// <summary>
        /// Gets or sets whether the keyboard is shown
        /// </summary>
        public bool IsShown { get; set; }
    }
}
