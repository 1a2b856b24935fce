/*
 * Describes an enterprise record that is stored in SQLite and sent as JSON, and formats its
 * support phone for display.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Account
{
    public class Enterprise
    {
        public Enterprise()
        {
        }

        /// <summary>
        /// Id is an alias of EnterpriseUID, so the table key and the JSON field always hold the
        /// same value; Id is left out of JSON, which carries EnterpriseUID only.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public int Id
        {
            get { return EnterpriseUID; }
            set { EnterpriseUID = value; }
        }

        public int EnterpriseUID { get; set; } = 0;
        public string? DomainNames { get; set; }
        public string? Description { get; set; }
        public string? ContactName { get; set; }
        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? Zip { get; set; }
        public short Status { get; set; } = 0;
       
        public string? SupportWebSite { get; set; }
        public string? SupportPhone { get; set; }
        public string? SupportPhoneExtension { get; set; }
        public string? SupportEMail { get; set; }

        /// <summary>
        /// Delete and Changed are not stored as table columns but are still serialized to JSON.
        /// </summary>
        [Ignore]
        public bool Delete { get; set; }
        [Ignore]
        public bool Changed { get; set; }


        /// <summary>
        /// Returns an empty string for a blank phone. Otherwise it returns the formatted number,
        /// with " x" and the trimmed extension appended when an extension is present; for example,
        /// extension " 42 " adds " x42".
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string FormattedSupportPhoneNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SupportPhone))
                {
                    return "";
                }

                var phone = StringUtil.FormatPhoneNumber(SupportPhone);

                if (!string.IsNullOrWhiteSpace(SupportPhoneExtension))
                {
                    phone += " x" + SupportPhoneExtension.Trim();
                }

                return phone;


            }
        }

    }
}
