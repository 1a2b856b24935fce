// Stand-in for Plugin.Fingerprint: the phone's fingerprint reader. Whether it is present and what it
// answers are set by the host (`biometric on|off`) or a test; by default there is none.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable }

    public class AuthenticationHelpTexts
    {
        public string MovedTooFast { get; set; }
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
        public bool ConfirmationRequired { get; set; }
        public AuthenticationHelpTexts HelpTexts { get; } = new AuthenticationHelpTexts();
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    /// <summary>The device's reader: present or not, and whether the finger laid on it is accepted.</summary>
    public class DeviceFingerprint : IFingerprint
    {
        public bool IsAvailable { get; set; }
        public bool Accepts { get; set; }

        /// <summary>
        /// The argument is ignored and only the IsAvailable set by the host is returned, unlike the
        /// plugin, which can also count the device's PIN or pattern when it is true.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(IsAvailable);

        /// <summary>
        /// Answers at once from IsAvailable and Accepts, and ignores the token, titles and
        /// alternative-authentication flag, whereas the plugin shows the system prompt and can be
        /// cancelled through the token.
        /// </summary>
        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            Microsoft.Maui.Device.Show("biometric", authRequestConfig.Reason);
            var status = !IsAvailable ? FingerprintAuthenticationResultStatus.NotAvailable
                : Accepts ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed;
            return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
        }
    }

    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new DeviceFingerprint();
    }
}
