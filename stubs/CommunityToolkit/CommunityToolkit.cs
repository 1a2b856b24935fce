// Stand-in for CommunityToolkit.Maui: a snackbar prints one line, as the phone would show it; the keyboard
// helpers have no keyboard to move.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface IAlert
    {
        Task Show(CancellationToken token = default);
    }

    public interface ISnackbar : IAlert
    {
    }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color ActionButtonTextColor { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Microsoft.Maui.Font Font { get; set; }
        public Microsoft.Maui.Font ActionButtonFont { get; set; }
    }
}


namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        public static Task<bool> ShowKeyboardAsync(this ITextInput targetView, CancellationToken token = default) => Task.FromResult(true);
        public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token = default) => Task.FromResult(true);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar : ISnackbar
    {
        private string _Text;
        private string _ActionButtonText;

        public static ISnackbar Make(string message, Action action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions visualOptions = null, IView anchor = null)
            => new Snackbar { _Text = message, _ActionButtonText = actionButtonText };

        /// <summary>Shows the bar; its action runs only if the user taps its button, which nobody does here.</summary>
        public Task Show(CancellationToken token = default)
        {
            Microsoft.Maui.Device.Show("snackbar", $"{_Text} [{_ActionButtonText}]");
            return Task.CompletedTask;
        }
    }
}
