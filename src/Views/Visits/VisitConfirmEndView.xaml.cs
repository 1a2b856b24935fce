/*
 * Code-behind for a view whose editor opens the soft keyboard when focused; on iOS only, it also
 * raises KeyboardShown with true on focus and false on unfocus so a listener can react.
 */
using IxnoTo.EltaNix.Common.Utilities;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitConfirmEndView : ContentView
{
    public event EventHandler<KeyboardShownEventArgs> KeyboardShown;
    public VisitConfirmEndView()
	{
        InitializeComponent();

        
	}

    private void Editor_Focused(object sender, FocusEventArgs e)
    {
        if (sender is Editor editor)
        {
            // The returned task is not awaited, so the event below may fire before the keyboard is
            // actually visible.
            editor.ShowKeyboardAsync(CancellationToken.None);

            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                KeyboardShown?.Invoke(sender, new KeyboardShownEventArgs(true));
            }
        }
    }

    private void Editor_Unfocused(object sender, FocusEventArgs e)
    {   
        // Unlike Editor_Focused, this fires for any sender, not only an Editor.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            KeyboardShown?.Invoke(sender, new KeyboardShownEventArgs(false));
        }
    }
}
