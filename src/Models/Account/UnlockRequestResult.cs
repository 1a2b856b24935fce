/*
 * Carries the server's status for an unlock step, along with contact details and password reset
 * identifiers that match those on UnlockRequest.
 */
using IxnoTo.EltaNix.Common.Utilities;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net.Http;

namespace IxnoTo.EltaNix.Models.Account
{
    public class UnlockRequestResult
    {
        /// <summary>
        /// InvalidCredentials is 0, so a result whose Status was never set reads as invalid
        /// credentials.
        /// </summary>
        public enum UnlockResultStatus
        {
            InvalidCredentials = 0,
            InvalidUnlockCode = 1,
            CredentialSuccess = 2,
            UnlockSent = 3,
            UnlockSuccess = 4,
            PasswordUpdated = 5,
            PasswordFailed = 6,
            NoConnection = -99,
            Exception = -98,
        }

        public UnlockResultStatus Status { get; set; }
        public string? EMailAddress { get; set; }

        public string? PhoneNumber { get; set; }

        public int PasswordResetUID { get; set; }
        public Guid PasswordResetID { get; set; } = Guid.Empty;
    }
}
