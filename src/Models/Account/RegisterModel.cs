/*
 * Holds the registration form state that a view binds to: names, three registration ID parts, an
 * access code, the password pair, and the resolved enterprise and user identifiers. Setters of the
 * fields the form edits raise change events, some under their own name and some for derived
 * read-only properties, so validity and strength displays update as the user types. Password
 * checks and strength text and color come from PasswordAdvisor. Computed properties are marked
 * JsonIgnore so that only entered data is serialized.
 */
using IxnoTo.EltaNix.Common.Security;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using System.ComponentModel;

#nullable enable

namespace IxnoTo.EltaNix.Models.Account
{
    public class RegisterModel : INotifyPropertyChanged
    {
        private string? _DomainName;
        private string? _FirstName;
        private string? _LastName;
        private string? _AccessCode;
        private string? _Password1;
        private string? _Password2;
        private string? _UserName;
        private string? _EMailAddress;


        /// <summary>
        /// The three ID parts start as empty strings rather than null because RegistrationIDLength
        /// reads their Length directly; assigning null to any of them would make that getter throw.
        /// </summary>
        private string _RegistrationID1 = "";
        private string _RegistrationID2 = "";
        private string _RegistrationID3 = "";
        private string _PhoneNumber = "";
        private string? _FullName;
        private int _WorkerUID;
        private int _UserUID;
        private int _EnterpriseUID;
        private short _TermsOfUseVersion;
        private Enterprise? _Enterprise;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// DomainName, FirstName, LastName, AccessCode and FullName raise a change under their own
        /// name on every set, even when the value is unchanged.
        /// </summary>
        public string? DomainName
        {
            get { return _DomainName; }
            set
            {
                _DomainName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DomainName"));
            }
        }

        public string? FirstName
        {
            get { return _FirstName; }
            set
            {
                _FirstName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirstName"));
            }
        }

        public string? LastName
        {
            get { return _LastName; }
            set
            {
                _LastName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LastName"));
            }
        }

        /// <summary>
        /// Total length of the three ID parts; for example, "ABC", "DEF" and "" give 6.
        /// </summary>
        [JsonIgnore]
        public int RegistrationIDLength
        {
            get { return RegistrationID1.Length + RegistrationID2.Length + RegistrationID3.Length; }
        }

        public string RegistrationID1
        {
            get { return _RegistrationID1; }
            set
            {
                _RegistrationID1 = value;
                // Only the combined length is announced; no ID part raises its own name.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RegistrationIDLength"));
            }
        }

        public string RegistrationID2
        {
            get { return _RegistrationID2; }
            set
            {
                _RegistrationID2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RegistrationIDLength"));
            }
        }

        public string RegistrationID3
        {
            get { return _RegistrationID3; }
            set
            {
                _RegistrationID3 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RegistrationIDLength"));
            }
        }

        public string? AccessCode
        {
            get { return _AccessCode; }
            set
            {
                _AccessCode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccessCode"));
            }
        }

        public string? Password1
        {
            get { return _Password1; }
            set
            {
                _Password1 = value;
                // Password1 feeds validity and both strength displays, so all three are refreshed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidPassword"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStrength"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStrengthColor"));
            }
        }

        public string? Password2
        {
            get { return _Password2; }
            set
            {
                _Password2 = value;
                // Password2 affects only the validity check, so the strength properties are not
                // raised here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidPassword"));
            }
        }

        /// <summary>
        /// Returns a color hex string depending on the strength level of the password.
        /// </summary>
        [JsonIgnore]
        public string? PasswordStrengthColor
        {
            // Reads the backing field directly, which is the same value Password1 returns.
            get { return PasswordAdvisor.PasswordStrengthColor(_Password1); }
        }

        /// <summary>
        /// Returns a string description of the strength level of the password.
        /// </summary>
        [JsonIgnore]
        public string? PasswordStrength
        {
            get { return PasswordAdvisor.StrengthText(_Password1); }
        }

        /// <summary>
        /// EMailAddress, PhoneNumber, Enterprise, UserName, the three UIDs and TermsOfUseVersion
        /// raise no change events, so bound views see no update when code sets them.
        /// </summary>
        public string? EMailAddress
        {
            get { return _EMailAddress; }
            set
            {
                _EMailAddress = value;
            }
        }

        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set
            {
                _PhoneNumber = value;
            }
        }

        public Enterprise? Enterprise
        {
            get { return _Enterprise; }
            set
            {
                _Enterprise = value;
            }
        }

        public string? FullName
        {
            get { return _FullName; }
            set
            {
                _FullName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullName"));
            }
        }

        public string? UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
            }
        }

        public int WorkerUID
        {
            get { return _WorkerUID; }
            set
            {
                _WorkerUID = value;
            }
        }

        public int UserUID
        {
            get { return _UserUID; }
            set
            {
                _UserUID = value;
            }
        }

        public int EnterpriseUID
        {
            get { return _EnterpriseUID; }
            set
            {
                _EnterpriseUID = value;
            }
        }

        /// <summary>
        /// Validity of the pair is decided entirely by PasswordAdvisor from both entries, and it is
        /// raised whenever either entry changes.
        /// </summary>
        [JsonIgnore]
        public bool IsValidPassword
        {
            get { 
                return PasswordAdvisor.IsValidPassword(Password1, Password2);
            }
        }

        /// <summary>
        /// Backed by a private field but with no notification or checks, so it behaves like an
        /// auto-property.
        /// </summary>
        public short TermsOfUseVersion { get => _TermsOfUseVersion; set => _TermsOfUseVersion = value; }
    }

}
