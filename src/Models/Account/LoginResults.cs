using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using System;

namespace IxnoTo.EltaNix.Models.Account
{
    /// <summary>
    /// Outcome of a sign-in attempt. Status stays Failure until it is set.
    /// </summary>
    public class LoginResults
    {
        public bool IsLocalAuthentication { get; set; } = false;

        /// <summary>
        /// Positive values are successes, zero is a generic failure, and negative values name
        /// specific failures.
        /// </summary>
        public enum SignInStatus
        {
            Success = 1,
            SuccessBiometric = 2,
            Failure = 0,
            InvalidUserName = -1,
            InvalidPassword = -2,
            MissingUserName = -3,
            Locked = -4,
            ChangePassword = -5,
            InvalidUnlockCode = -6,
            Disabled = -7,
            Deleted = -8,
            Exception = -97,
            LocalCredentialsExpired = -98,
            NotConnected = -99
        }

        

        public SignInStatus Status { get; set; } = SignInStatus.Failure;
        public CurrentUser? User { get; set; }
        public string? Message { get; set; }

        public Enterprise? Enterprise { get; set; }
        public MobileSupport? Support { get; set; }

        /// <summary>
        /// If there is a significant mismatch between the client and server times there can be issues. This should prevent that.
        /// Don't perform any login operations when this value is true and show a message to the user to verify their time setting.
        /// </summary>
        public bool DeviceTimeDiscrepency { get; set; } = false;
    }


}
