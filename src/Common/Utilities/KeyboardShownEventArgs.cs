namespace IxnoTo.EltaNix.Common.Utilities
{
    //
    // Summary:
    //     KeyboardShownEventArgs: keyboard event Args
    public class KeyboardShownEventArgs
    {
        //
        // Summary:
        //     public KeyboardShownEventArgs
        public KeyboardShownEventArgs() { }
        //
        // Summary:
        //     public KeyboardShownEventArgs
        //
        // Parameters:
        //   isShown:
        public KeyboardShownEventArgs(bool isShown)
        {
            IsShown = isShown;
        }

        //
        // Summary:
        //     Gets or sets whether the keyboard is shown
        public bool IsShown { get; set; }
    }
}
