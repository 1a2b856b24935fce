/*
 * Holds the state of an account unlock and password reset flow that a view binds to. That state is
 * the user's domain, user name and first name, the chosen delivery method for an unlock code, the
 * code itself, and a new password pair. Mode records which of the four steps the view shows.
 * Validity getters gate each step, and setters of the identity fields and of Method raise change
 * events so those gates refresh. Password strength and validity come from PasswordAdvisor.
 */
using IxnoTo.EltaNix.Common.Security;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

#nullable enable

namespace IxnoTo.EltaNix.Models.Account
{
    public class UnlockRequest : INotifyPropertyChanged
    {
        public enum Modes
        {
            Credentials,
            Method,
            Code,
            Password            
        }

        /// <summary>
        /// None is -1 and is the starting value of Method, so neither option shows as selected
        /// until one is picked; EMail and Text use 0 and 1.
        /// </summary>
        public enum UnlockRequestMethod
        {
            None = -1,
            EMail = 0,
            Text = 1
        }

        
        public string? Destination { get; set; }
        private UnlockRequestMethod _Method = UnlockRequestMethod.None;
        /// <summary>
        /// These private auto-properties serve as backing stores for the public notifying
        /// properties below.
        /// </summary>
        private string? _UserName { get; set; }
        private string? _DomainName { get; set; }
        private string? _FirstName { get; set; }
        public Modes Mode { get; set; }
        /// <summary>
        /// UnlockCode starts empty, so IsValidUnlockInputWithCode stays false until six characters
        /// are entered. UnlockCode and the password fields raise no change events.
        /// </summary>
        public string? UnlockCode { get; set; } = "";

        public int PasswordResetUID { get; set; }

        public Guid PasswordResetID { get; set; } = Guid.Empty;

        public string? Password1 { get; set; }
        public string? Password2 { get; set; }

        public string? Application { get; set; } = "YOUR_APPLICATION_ID";

        public UnlockRequest()
        {
        }

        public event PropertyChangedEventHandler? PropertyChanged;


        /// <summary>
        /// Raises Method, both selection flags and IsValidUnlockInput;
        /// IsValidUnlockInputWithMethod, which depends on Method, is not raised.
        /// </summary>
        public UnlockRequestMethod Method
        {
            get { return _Method; }
            set
            {
                _Method = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Method"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEMailSelected"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTextSelected"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
            }
        }
        

        public string? DomainName
        {
            get { return _DomainName; }
            set
            {
                _DomainName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
            }
        }

        public string? UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
            }
        }

        public string? FirstName
        {
            get { return _FirstName; }
            set
            {
                _FirstName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
            }
        }

        /// <summary>
        /// Domain and user name need at least 3 characters and first name at least 2; null fails
        /// through the lifted comparison.
        /// </summary>
        public bool IsValidUnlockInput
        {
            get
            {
                if ((DomainName?.Length > 2) && (UserName?.Length > 2) && (FirstName?.Length > 1))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Adds a chosen method to IsValidUnlockInput, so it stays false while Method is None.
        /// </summary>
        public bool IsValidUnlockInputWithMethod
        {
            get
            {
                if (IsValidUnlockInput && Method != UnlockRequestMethod.None)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            
        }
        /// <summary>
        /// Checks domain and user name as above plus an unlock code of exactly 6 characters; first
        /// name is not checked at this step.
        /// </summary>
        public bool IsValidUnlockInputWithCode
        {
            get
            {
                if ((DomainName?.Length > 2) && (UnlockCode?.Length == 6) && (UserName?.Length > 2))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Setting true selects e-mail, and setting false is ignored, so the flag clears only when
        /// Text is chosen, the way a pair of radio buttons behaves.
        /// </summary>
        public bool IsEMailSelected
        {
            get
            {
                return Method == UnlockRequestMethod.EMail;
            }
            set
            {
                if (value == true)
                {
                    Method = UnlockRequestMethod.EMail;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
                }
            }
        }

        public bool IsTextSelected
        {
            get
            {
                return Method == UnlockRequestMethod.Text;
            }
            set
            {
                if (value == true)
                {
                    Method = UnlockRequestMethod.Text;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidUnlockInput"));
                }
            }
        }
        
        [JsonIgnore]
        public bool IsValidPassword
        {
            get
            {
                return PasswordAdvisor.IsValidPassword(Password1, Password2);
            }
        }

        /// <summary>
        /// Returns a color hex string depending on the strength level of the password.
        /// </summary>
        [JsonIgnore]
        public string? PasswordStrengthColor
        {
            get { return PasswordAdvisor.PasswordStrengthColor(Password1); }
        }

        /// <summary>
        /// Returns a string description of the strength level of the password.
        /// </summary>
        [JsonIgnore]
        public string? PasswordStrength
        {
            get { return PasswordAdvisor.StrengthText(Password1); }
        }


    }
}
