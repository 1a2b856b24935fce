using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.ViewModels;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Security.ViewModels
{
    public class RecoverPasswordViewModel: BaseViewModel
    {

        /// <summary>
        /// Starts as Request, the first enum member.
        /// </summary>
        private ViewMode _CurrentViewMode;
        private UnlockRequest _Credentials = new UnlockRequest();
        private bool _IsRunning = false;
        private string _ActualEMail;
        private string _ActualPhone;
        public RecoverPasswordViewModel()
        {
            // Subscribed before the prefill below, so changes made to the request from here on are
            // forwarded by the handler.
            _Credentials.PropertyChanged += _Credentials_PropertyChanged;
            var user = CurrentUserFactory.GetCurrentUser(this.Database);
            // With no current user, the user name and domain start empty.
            if (user != null)
            {
                this._Credentials.UserName = user.UserName;
                this._Credentials.DomainName = user.DomainName;
            }
            // Both commands can always execute. Input checks live in EnableSubmit and in the mode
            // switch inside Submit.
            this.SubmitCommand = new RelayCommand(() => { Submit(); }, () => { return true; });
            this.CancelCommand = new RelayCommand(() => { GoToLogin();  }, () => { return true; });
        }

        private void _Credentials_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name tells bindings that every property changed. Derived values such
            // as EnableSubmit and PasswordStrength then re-read.
            OnPropertyChanged(null);
        }

        public System.Windows.Input.ICommand SubmitCommand { get; private set; }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public UnlockRequest Request
        {
            get
            {
                return _Credentials;
            }
        }
        private void StartUnlock(UnlockRequest.Modes mode)
        {
            // Submit returns at once. The service call and StatusChanged run on a thread-pool
            // thread, not on the caller's thread.
            System.Threading.ThreadPool.QueueUserWorkItem(async (x) =>
            {
                await StartUnlockThread(mode);
            });
        }

        private async Task StartUnlockThread(UnlockRequest.Modes mode)
        {
            // Mode is written into the same UnlockRequest instance the view edits. The service
            // receives the whole request, including fields from earlier steps.
            _Credentials.Mode = mode;
            // A default-constructed CancellationToken can never be cancelled, so this call runs
            // until the service returns.
            var results = await AuthenticationService.UnlockRequest(new CancellationToken(), _Credentials);
            // A null result only clears IsRunning. No message is shown and the mode stays as it
            // was.
            if(results != null)
            {
                StatusChanged(results);
            }
            else
            {
                this.IsRunning = false;
            }
        }

        /// <summary>
        /// Submits the form to change the password or submit the account credentials
        /// </summary>
        private void Submit()
        {
            // Set before dispatching. StartUnlockThread or StatusChanged clears it when the call
            // finishes.
            this.IsRunning = true;
            switch (_CurrentViewMode)
            {
                case ViewMode.Request:
                    SubmitCredentials();
                    break;
                case ViewMode.MethodEntry:
                    SubmitMethod();
                    break;
                case ViewMode.UnlockCodeEntry:
                    SubmitUnlockCode();
                    break;
                case ViewMode.NewPasswordEntry:
                    SubmitPassword();
                    break;
                case ViewMode.Completed:
                    GoToLogin();
                    break;
            }
        }



        /// <summary>
        /// The submit button has a different caption on the form depending on the mode.
        /// </summary>
        public string SubmitButtonText
        {
            get
            {
                var retval = "Submit";
                // MethodEntry and UnlockCodeEntry keep the default "Submit" caption.
                switch(_CurrentViewMode)
                {
                    case ViewMode.Request:
                        retval = "Submit Credentials";
                        break;
                    case ViewMode.NewPasswordEntry:
                        retval = "Update Password";
                        break;
                    case ViewMode.Completed:
                        retval = "Go To Login";
                        break;
                }
                return retval;
            }
        }

        /// <summary>
        /// The submit button is only active when all input is valid for the given mode
        /// </summary>
        public bool EnableSubmit
        {
            get
            {
                // Any mode not listed keeps submit disabled.
                var retval = false;
                switch (_CurrentViewMode)
                {
                    case ViewMode.Request:
                        retval = EnableSubmitCredentials;
                        break;
                    case ViewMode.MethodEntry:
                        retval = EnableSubmitMethod;
                        break;
                    case ViewMode.UnlockCodeEntry:
                        // The code must be exactly 6 characters. PasswordResetUID is only set by
                        // an UnlockSent result.
                        if(UnlockCode != null && UnlockCode.Length == 6 && _Credentials.PasswordResetUID > 0)
                        {
                            retval = true;
                        }
                        break;
                    case ViewMode.NewPasswordEntry:
                        retval = _Credentials.IsValidPassword;
                        break;
                    case ViewMode.Completed:
                        retval = true;
                        break;
                }
                return retval;
            }
        }

        /// <summary>
        /// Cancel is allowed except in completed mode
        /// </summary>
        public bool ShowCancel
        {
            get
            {
                var retval = true;
                // Completed is the only mode without cancel, since submit already returns to login
                // there.
                if(_CurrentViewMode == ViewMode.Completed)
                {
                    retval = false;
                }

                return retval;
            }
        }

        /// <summary>
        /// Submits valid credentials to get the email or phone number
        /// </summary>
        private void SubmitCredentials()
        {
            StartUnlock(UnlockRequest.Modes.Credentials);
        }

        public bool IsTextSelected
        {
            get
            {
                return _Credentials.IsTextSelected;
            }
            set
            {
                _Credentials.IsTextSelected = value;
            }
        }

        public bool IsEMailSelected
        {
            get
            {
                return _Credentials.IsEMailSelected;
            }
            set
            {
                _Credentials.IsEMailSelected = value;
            }
        }

        public bool HasEMail
        {
            get
            {
                // True only after a CredentialSuccess result with an accepted address. The stored
                // address is cleared again on the next such result.
                return !string.IsNullOrWhiteSpace(_ActualEMail);
            }
        }

        public bool HasPhone
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_ActualPhone);
            }
        }


        public string DomainName
        {
            get
            {
                return _Credentials.DomainName;
            }
            set
            {
                _Credentials.DomainName = value;
            }
        }

        /// <summary>
        /// The user name text for the unlock request
        /// </summary>
        public string UserName
        {
            get
            {
                return _Credentials.UserName;
            }
            set
            {
                _Credentials.UserName = value;
            }
        }

        public string FirstName
        {
            get
            {
                return _Credentials.FirstName;
            }
            set
            {
                _Credentials.FirstName = value;
            }
        }

        /// <summary>
        /// The unlock code for the method entry
        /// </summary>
        public string UnlockCode
        {
            get
            {
                return _Credentials.UnlockCode;
            }
            set
            {
                _Credentials.UnlockCode = value;
                // Raises a full refresh so EnableSubmit re-evaluates as each character of the code
                // is typed.
                OnPropertyChanged(null);
            }
        }


        /// <summary>
        /// Submits the choice of email or password to receive a code
        /// </summary>
        private void SubmitMethod()
        {
            StartUnlock(UnlockRequest.Modes.Method);
        }

        /// <summary>
        /// Submits the unlock code for verification
        /// </summary>
        private void SubmitUnlockCode()
        {
            StartUnlock(UnlockRequest.Modes.Code);
        }

        /// <summary>
        /// Submits the new password
        /// </summary>
        private void SubmitPassword()
        {
            StartUnlock(UnlockRequest.Modes.Password);
        }

        private void GoToLogin()
        {
            RoutingService.NavigateTo("LoginPage", true);
        }

        /// <summary>
        /// Obfuscated email
        /// </summary>
        private string ObfuscatedEMail
        {
            get
            {
                try
                {
                    // A null _ActualEMail throws here and the catch returns "". Without an '@'
                    // after the first character, the result is also "".
                    var at = _ActualEMail.IndexOf("@");
                    if (at > 0)
                    {
                        return _ActualEMail.Substring(0, 2) + "**********" + _ActualEMail.Substring(at);
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Obfuscated phone number
        /// </summary>
        private string ObfusacatedPhone
        {
            get
            {
                // Same rule as in StatusChanged: exactly 10 characters, and only the last four are
                // shown.
                if(string.IsNullOrWhiteSpace(_ActualPhone) == false && _ActualPhone.Length == 10)
                {
                    return "***-***-" + _ActualPhone.Substring(6);
                }
                return "";
            }
        }

        /// <summary>
        /// Called when the status changes for a change to the request
        /// </summary>
        /// <param name="result"></param>
        internal void StatusChanged(UnlockRequestResult result)
        {
             // Each status moves the wizard forward, back to Request, or keeps the current mode
             // and only sets Message. Message, EMailAddress and PhoneNumber raise no change events
             // of their own. The IsRunning = false at the end raises a null-name notification,
             // which refreshes them, so it must stay the last step.
             switch (result.Status)
            {
                //get the  request
                case UnlockRequestResult.UnlockResultStatus.CredentialSuccess:
                    // Clears the previous contact details first, so a repeated credential check
                    // never keeps a value from an earlier account.
                    Message = "";
                    _Credentials.Method = UnlockRequest.UnlockRequestMethod.None;
                    EMailAddress = "";
                    PhoneNumber = "";
                    _ActualEMail = null;
                    _ActualPhone = null;

                    if (string.IsNullOrWhiteSpace(result.EMailAddress) == false)
                    {
                        var at = result.EMailAddress.IndexOf("@");
                        if (at > 0)
                        {
                            this.EMailAddress = "EMail " + result.EMailAddress.Substring(0, 2) + "**********" + result.EMailAddress.Substring(at);
                            _ActualEMail = result.EMailAddress;
                            _Credentials.Method = UnlockRequest.UnlockRequestMethod.EMail;
                        }
                    }
                    // Only a number of exactly 10 characters is accepted; any other length is
                    // ignored. Example: "5551234567" shows as "Text ***-***-4567".
                    if (string.IsNullOrWhiteSpace(result.PhoneNumber) == false && result.PhoneNumber.Length == 10)
                    {
                        this.PhoneNumber = "Text ***-***-" + result.PhoneNumber.Substring(6);
                        _ActualPhone = result.PhoneNumber;
                        // The phone check runs after the email check, so when both are usable the
                        // preselected method is Text.
                        _Credentials.Method = UnlockRequest.UnlockRequestMethod.Text;
                    }
                    // None here means neither contact passed its check. The view stays in Request
                    // mode with an explanatory message.
                    if (_Credentials.Method == UnlockRequest.UnlockRequestMethod.None)
                    {
                        this.Message = "An email address or phone number is not setup on the account.  Contact your supervisor to assist with changing the password or adding a phone number or email address";
                    }
                    else
                    {
                        this.CurrentViewMode = ViewMode.MethodEntry;
                    }
                    break;
                //make the request
                case UnlockRequestResult.UnlockResultStatus.UnlockSent:
                    // Any method other than EMail falls back to the phone text, including None.
                    var method = "";
                    if(_Credentials.Method == UnlockRequest.UnlockRequestMethod.EMail)
                    {
                        method = this.ObfuscatedEMail;
                    }
                    else
                    {
                        method = this.ObfusacatedPhone;
                    }
                    // The UnlockCodeEntry case of EnableSubmit needs PasswordResetUID > 0, so
                    // these ids must be stored before switching mode.
                    Request.PasswordResetUID = result.PasswordResetUID;
                    Request.PasswordResetID = result.PasswordResetID;
                    this.Message = "An unlock code has been sent to " + method + ".  Enter the unlock code below.";
                    this.CurrentViewMode = ViewMode.UnlockCodeEntry;
                    break;
                    //update the password
                case UnlockRequestResult.UnlockResultStatus.UnlockSuccess:
                    this.Message = "Enter a new password.";
                    this.CurrentViewMode = ViewMode.NewPasswordEntry;
                    break;
                //show the login
                case UnlockRequestResult.UnlockResultStatus.PasswordUpdated:
                    Message = "The password has been updated";
                    this.CurrentViewMode = ViewMode.Completed;
                    break;
                case UnlockRequestResult.UnlockResultStatus.InvalidCredentials:
                    CurrentViewMode = ViewMode.Request;
                    this.Message = "The domain name or user name is not valid";
                    break;
                // Code, password and connection failures leave CurrentViewMode unchanged so the
                // user can retry the same step. Only InvalidCredentials resets to Request.
                case UnlockRequestResult.UnlockResultStatus.InvalidUnlockCode:
                    this.Message = "The unlock code is not valid or has expired";
                    break;
                case UnlockRequestResult.UnlockResultStatus.PasswordFailed:
                    this.Message = "The password could not be updated.  Please try again.";
                    break;
                case UnlockRequestResult.UnlockResultStatus.NoConnection:
                    this.Message = "A connection could not be established with the Ascend server.  Check your internet connection and try again.";
                    break;
            }
            this.IsRunning = false;           
        }

        /// <summary>
        /// Determines if the view is running a command and blocking updates
        /// </summary>
        public bool IsRunning
        {
            get { return _IsRunning; }
            set
            {
                // Every change notifies all properties, because the Enable* and IsWaiting values
                // all depend on this flag.
                _IsRunning = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Determines if the view is ready for updates
        /// </summary>
        public bool IsWaiting
        {
            get { return !_IsRunning; }
        }

        /// <summary>
        /// Determins if the submit button for the credentials is enabled
        /// </summary>
        public bool EnableSubmitCredentials
        {
            get
            {
                // Blocks a second credential submit while a request is still running.
                return _IsRunning == false && _Credentials.IsValidUnlockInput;
            }
        }

        /// <summary>
        /// Determines if the submit button for the method is enabled
        /// </summary>
        public bool EnableSubmitMethod
        {
            get
            {
                return _IsRunning == false && _Credentials.IsValidUnlockInputWithMethod;
            }
        }

        /// <summary>
        /// Defines the view mode for the current instance
        /// </summary>
        public enum ViewMode
        {
            /// <summary>
            /// The view is to allow a changing the password or requesting the unlock code
            /// </summary>
            Request,

            /// <summary>
            /// Once the user is verified they can choose the method to send the unlock code
            /// </summary>
            MethodEntry,

            /// <summary>
            /// The unlock code view is used to verify the unlock has been received to access for updates
            /// </summary>
            UnlockCodeEntry,

            /// <summary>
            /// Once the unlock code is received and valid this view allows for a new password
            /// </summary>
            NewPasswordEntry,
            /// <summary>
            /// Once the password is updated we are allowed to go back to the login screen
            /// </summary>
            Completed
        }

        /// <summary>
        /// Gets the current view mode for the instance
        /// </summary>
        public ViewMode CurrentViewMode
        {
            get
            {
               return _CurrentViewMode;
                
            }
            set
            {
                // Assigning the current mode again raises no notification.
                if (_CurrentViewMode != value)
                {
                    _CurrentViewMode = value;
                    OnPropertyChanged(null);

                }
            }
        }

        /// <summary>
        /// Instance can update the password
        /// </summary>
        public bool IsRequestMode
        {
            get
            {
                return (_CurrentViewMode == ViewMode.Request);
            }
        }

        /// <summary>
        /// Instance has entered domain and name
        /// </summary>
        public bool IsMethodEntry
        {
            get
            {
                return (_CurrentViewMode == ViewMode.MethodEntry);
            }
        }


        /// <summary>
        /// Instance is waiting for the unlock responsee
        /// </summary>
        public bool IsUnlockCodeMode
        {
            get
            {
                return (_CurrentViewMode == ViewMode.UnlockCodeEntry);
            }
        }


        /// <summary>
        /// Instance is waiting for the new password
        /// </summary>
        public bool IsPasswordEntry
        {
            get
            {
                return (_CurrentViewMode == ViewMode.NewPasswordEntry);
            }
        }


        /// <summary>
        /// Instance is completed and waiting to go the login view
        /// </summary>
        public bool IsCompletedMode
        {
            get
            {
                return (_CurrentViewMode == ViewMode.Completed);
            }
        }


        public string Password1
        {
            get
            {
                return _Credentials.Password1;
            }
            set
            {
                _Credentials.Password1 = value;
                OnPropertyChanged(null);
            }
        }

        public string Password2
        {
            get
            {
                return _Credentials.Password2;
            }
            set
            {
                _Credentials.Password2 = value;
                OnPropertyChanged(null);
            }
        }

        public string PasswordStrengthColor
        {
            get
            {
                return _Credentials.PasswordStrengthColor;
            }
        }

        public string PasswordStrength
        {
            get
            {
                return _Credentials.PasswordStrength;
            }
        }


        public string PhoneNumber { get; set; }

        public string EMailAddress { get; set; }

        public string Message { get; set; }
    }
}
