/*
 * Carries the server's answer to one registration step: its status, the identifiers and
 * credentials it resolved, a message and the enterprise.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;
using System;

namespace IxnoTo.EltaNix.Models.Account
{
    public class RegistrationResults
    {
        /// <summary>
        /// Positive values name successive stages from 1 to 4, negative values name failures, and
        /// None is 0, which is also the value an unset Status holds.
        /// </summary>
        public enum RegistrationStatus
        {
            None = 0,
            AccessCodeAndRegistrationIDValidated = 1,
            UserNameAndPasswordValidated = 2,
            ContactInformationUpdated = 3,
            RegistrationCompleted = 4,
            InvalidAccessCodeOrRegistrationID = -1,
            InvalidUserName = -2,
            ExistingUserName = -3,
            RegistrationPreviouslyCompleted = -4,
            RetryLimitExceeded = -5,
            ServerConnectionFailed = -6,
            Exception = -7
        }

        public int EnterpriseUID { get; set; }
        public int UserUID { get; set; }
        public int WorkerUID { get; set; }
        public string? FullName { get; set; }
        public string? Message { get; set; }
        public string? DomainName { get; set; }
        public string? UserName { get; set; }
        /// <summary>
        /// Password has no JsonIgnore, so it is serialized along with the rest of the result.
        /// </summary>
        public string? Password { get; set; }

        public RegistrationStatus Status { get; set; }


        public Enterprise? Enterprise { get; set; }
    }

}
