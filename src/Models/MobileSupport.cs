using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// The agency's settings for the mobile app, sent with the login and kept per enterprise.
    /// </summary>
    public class MobileSupport
    {
        public enum HourThresholdTypes
        {
            PerProgramType,
            AcrossAllProgramTypes
        }

        /// <summary>
        /// The enterprise UID.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public decimal AndroidVersion { get; set; }
        public bool AllowBiometricAuth { get; set; }
        public bool BiometricRequireIndividualAuth { get; set; }
        public bool AllowClockInOutsideFence { get; set; }
        public bool AllowVisitEdits { get; set; }
        public bool AutoSchedule { get; set; }
        public bool StartAnyClient { get; set; }
        public bool EnableScheduling { get; set; }
        public bool RequireSchedule { get; set; }
        public bool PreventClockInOverAllowedHours { get; set; }
        public bool PreventClockInOverAuthorizedHours { get; set; }
        public int GPSMaxRange { get; set; }
        public decimal ScheduleWindow { get; set; }
        public int OverAuthWarningCount { get; set; }
        public string OverAuthPolicyMessage { get; set; }
        public string WelcomeTitle { get; set; }
        public string WelcomeMessage { get; set; }
        public string SupportWebSite { get; set; }
        public string SupportPhoneNumber { get; set; }
        public string SupportEMail { get; set; }
        public string SupportMessage { get; set; }
        public decimal RemainingHoursReminder { get; set; }
        public decimal WeeklyHoursFactor { get; set; }
        public HourThresholdTypes HourThresholdType { get; set; }
        public int? DaysClockCanBeModified { get; set; }

        [JsonIgnore]
        public string ClockOutReminderNotificationTimesJson
        {
            get
            {
                return ClockOutReminderNotificationTimes?.Any() == true ? JsonConvert.SerializeObject(ClockOutReminderNotificationTimes) : null;
            }
            set
            {
                ClockOutReminderNotificationTimes = !string.IsNullOrWhiteSpace(value) ? JsonConvert.DeserializeObject<List<int>>(value) : null;
            }
        }

        /// <summary>
        /// Minutes from the expected end of a visit at which to remind the worker to clock out (negative is before).
        /// </summary>
        [Ignore]
        public List<int> ClockOutReminderNotificationTimes { get; set; }

        /// <summary>
        /// The number of days back that a clock time may be moved.
        /// </summary>
        public int GetDaysClockCanBeModifiedOrDefault()
        {
            return DaysClockCanBeModified.GetValueOrDefault();
        }
    }

    public static class MobileSupportFactory
    {
        /// <summary>
        /// The settings of an enterprise, or null.
        /// </summary>
        public static MobileSupport GetForEnterprise(IDatabaseConnection database, int enterpriseUID)
        {
            return database.Connection.Table<MobileSupport>().Where(x => x.Id == enterpriseUID).FirstOrDefault();
        }

        /// <summary>
        /// The settings of the enterprise that answers to a domain name, or null.
        /// </summary>
        public static MobileSupport GetForDomainName(IDatabaseConnection database, string domainName)
        {
            if (string.IsNullOrWhiteSpace(domainName))
            {
                return null;
            }

            var enterprise = database.Connection.Table<Enterprise>().ToList()
                .FirstOrDefault(e => (e.DomainNames ?? "").Split(',', ';').Any(d => string.Equals(d.Trim(), domainName.Trim(), StringComparison.OrdinalIgnoreCase)));

            return enterprise == null ? null : GetForEnterprise(database, enterprise.EnterpriseUID);
        }
    }
}
