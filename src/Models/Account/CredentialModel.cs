/*
 * Holds login form input plus device details and reports, through IsValidInput, whether the
 * domain, user name and password meet length limits. The three credential setters raise a change
 * for IsValidInput, so bound controls re-check it on each edit. Clone copies the credentials for
 * reuse.
 */
using IxnoTo.EltaNix.Common;
using System;
using System.ComponentModel;

#nullable enable

namespace IxnoTo.EltaNix.Models.Account
{
    public class CredentialModel : INotifyPropertyChanged
    {
        private string? _DomainName;
        private string? _UserName;
        private string? _Password;

        public string? DeviceModel { get; set; }
        public string? DeviceManufacturer { get; set; }
        public string? DeviceName { get; set; }
        public string? DeviceVersion { get; set; }
        public string? DevicePlatform { get; set; }
        public string? DeviceIdiom { get; set; }

        public int DeviceType { get; set; }
        public Guid DeviceUUID { get; set; }
        public long DeviceTime { get; set; }

        public decimal CodeVersion { get; set; }

        public Guid SyncID { get; set; } = Guid.Empty;
        public string? Application { get; set; } = "YOUR_APPLICATION_ID";
        public int UserUID { get; set; } = 0;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Setting DomainName or UserName raises a change only for IsValidInput, not for the
        /// property's own name.
        /// </summary>
        public string? DomainName
        {
            get { return _DomainName; }
            set
            {
                _DomainName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidInput"));
            }
        }

        public string? UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidInput"));
            }
        }

        public string? Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsValidInput"));
                // Password is the only credential that also raises its own name, so views bound to
                // it refresh when it is set from code.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Password"));
            }
        }
        public bool IsBiometric { get; set; }

        public enum CredentialMode
        {
            Login,
            UnlockRequest,
            UnlockCode
        }

        /// <summary>
        /// Domain and user name need at least 3 characters and the password 8 to 22. A null value
        /// makes its lifted comparison false, so null fails. For example, a 23-character password
        /// returns false.
        /// </summary>
        public bool IsValidInput
        {
            get
            {
                if ((DomainName?.Length > 2) &&
                    (Password?.Length >= 8) && 
                    (Password?.Length < 23) &&
                    (UserName?.Length > 2))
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
        /// Copies only the three credentials, IsBiometric, Application and CodeVersion; device
        /// fields, SyncID and UserUID keep their defaults on the copy. The new object has no
        /// subscribers yet, so the setters' events reach no one.
        /// </summary>
        public CredentialModel Clone()
        {
            return new CredentialModel()
            {
                DomainName = this.DomainName,
                Password = this.Password,
                UserName = this.UserName,
                IsBiometric = this.IsBiometric,
                Application = this.Application,
                CodeVersion = this.CodeVersion
            };
        }

    }
    
}
