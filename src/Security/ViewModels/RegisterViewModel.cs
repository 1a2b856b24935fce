/*
 * Drives a multi-step account registration screen whose current step is held in Phase. Each step's
 * command sets IsRunning, then StartRegistration sends the shared Registration model to
 * AuthenticationService.Register on a thread-pool thread, together with the phase being submitted.
 * The returned status either moves Phase from Credentials to UserNameAndPassword, Contact,
 * TermsOfUse and Completion, or sets Message. Bindings are then told to re-read everything before
 * IsRunning is cleared on the main thread. Edits to Registration, and changes to Phase or
 * IsRunning, all go through NotifyAllChanges so the mode flags and Can* properties stay current.
 */
#region Using Directives

using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.ViewModels;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

#endregion

namespace IxnoTo.EltaNix.Security.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// True from the moment a step is submitted until the server reply has been applied;
        /// IsWaiting is its negation.
        /// </summary>
        private bool _IsRunning;
        private string _TermsOfUse;
        /// <summary>
        /// Only written through the Phase property, so every change re-raises the mode flags.
        /// </summary>
        private RegistrationPhase _Phase;
        private string _Message;

        #endregion

        #region Constructor
        public RegisterViewModel()
        {
            // The terms text is read once here; TermsOfUse has no setter, so it stays the same for
            // the life of this view model.
            _TermsOfUse = Common.Definitions.TermsOfUse;
            // Registration already exists here because property initializers run before the
            // constructor body. This subscription makes any edit to the model refresh derived
            // flags such as EnableSubmitCredentials.
            Registration.PropertyChanged += Registration_PropertyChanged;

            RegisterCommand = new Command(() =>
            {
                IsRunning = true;
                StartRegistration(RegistrationPhase.Credentials);
            },
            () =>
            {
                return true;
            });

            UserNameAndPasswordCommand = new Command(() =>
            {
                IsRunning = true;
                StartRegistration(RegistrationPhase.UserNameAndPassword);
            },
            () =>
            {
                return true;
            });

            // Finishing and cancelling both navigate to the login page as a new root.
            CompletionCommand = new Command(() => GoToLogin(),
            () =>
            {
                return true;
            });

            CancelCommand = new Command(() => GoToLogin(),
            () =>
            {
                return true;
            });

            ResetCommand = new Command(() => Reset(),
            () =>
            {
                return true;
            });

            // Submits the contact details; a ContactInformationUpdated reply moves the screen to
            // the terms of use.
            UpdateContactCommand = new Command(() =>
            {
                IsRunning = true;
                StartRegistration(RegistrationPhase.Contact);
            },
            () =>
            {
                return true;
            });
            // Goes through AcceptTermsOfUse so the accepted version is stamped on the model before
            // submitting.
            AcceptTermsOfUseCommand = new Command(() => AcceptTermsOfUse(),() => true);

        }
        #endregion
        #region Properties
        public ICommand RegisterCommand { get; private set; }
        public ICommand UserNameAndPasswordCommand { get; private set; } 
        public ICommand UpdateContactCommand { get; private set; }
        public ICommand CompletionCommand { get; private set; }
        public ICommand AcceptTermsOfUseCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        /// <summary>
        /// The setter is private, so only server replies and Reset move between steps.
        /// NotifyAllChanges refreshes every Is*Mode flag and PhaseDescription at once.
        /// </summary>
        public RegistrationPhase Phase
        {
            get { return _Phase; }
            private set
            {
                _Phase = value;
                NotifyAllChanges();
            }
        }
        /// <summary>
        /// Its setter raises no change event. Reset swaps the instance, raises "Registration"
        /// itself and re-subscribes to the new model.
        /// </summary>
        public RegisterModel Registration { get; set; } = new RegisterModel();
        #endregion

        #region Methods
        public void AcceptTermsOfUse()
        {
            IsRunning = true;
            // TermsOfUseVersion is fixed at 1, so every acceptance records that same version.
            Registration.TermsOfUseVersion = TermsOfUseVersion ;
            StartRegistration(RegistrationPhase.TermsOfUse);
        }
        /// <summary>
        /// Returns immediately. The server call and all result handling run on a thread-pool
        /// thread, so Phase and Message are set off the UI thread and depend on OnPropertyChanged
        /// to marshal notifications.
        /// </summary>
        void StartRegistration(RegistrationPhase phase)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(async (o) =>
            {
                await StartRegistrationThread(phase);
            });
        }
        async Task StartRegistrationThread(RegistrationPhase phase)
        {
            // The phase argument tells the server which step's fields are being submitted; the
            // whole Registration model is sent each time.
            RegistrationResults results = await AuthenticationService.Register(new CancellationToken(), Registration, phase);

            // A null result leaves the model, Phase and Message untouched; only the final refresh
            // and the clearing of IsRunning happen.
            if (results != null)
            {
                // FullName is always overwritten, but the UIDs are copied only when positive, so a
                // reply carrying 0 keeps the value learned earlier. For example, if one step
                // returns UserUID 57 and the next returns 0, UserUID stays 57.
                Registration.FullName = results.FullName;
                if (results.EnterpriseUID > 0)
                {
                    Registration.EnterpriseUID = results.EnterpriseUID;
                }
                if (results.WorkerUID > 0)
                {
                    Registration.WorkerUID = results.WorkerUID;
                }
                if (results.UserUID > 0)
                {

                    Registration.UserUID = results.UserUID;
                }
                // Success statuses advance Phase, while failure statuses keep the current step and
                // only set Message, so the user can correct input and resubmit. A status not
                // listed here changes neither.
                switch (results.Status)
                {
                    // Clears any earlier error before showing the username step.
                    case RegistrationResults.RegistrationStatus.AccessCodeAndRegistrationIDValidated:
                        Phase = RegistrationPhase.UserNameAndPassword;
                        Message = "";
                        break;
                    case RegistrationResults.RegistrationStatus.ContactInformationUpdated:
                        Phase = RegistrationPhase.TermsOfUse;
                        break;
                    case RegistrationResults.RegistrationStatus.RegistrationCompleted:
                        Phase = RegistrationPhase.Completion;
                        break;
                    case RegistrationResults.RegistrationStatus.ExistingUserName:
                        Message = "A user account already exists with this user name";
                        break;
                    case RegistrationResults.RegistrationStatus.InvalidAccessCodeOrRegistrationID:
                        Message = "Invalid Access Code or the name doesn't match the account records";
                        break;
                    case RegistrationResults.RegistrationStatus.InvalidUserName:
                        Message = "Invalid User Name";
                        break;
                    case RegistrationResults.RegistrationStatus.RegistrationPreviouslyCompleted:
                        Message = "This account has already been registered.  Login with your credentials on the login page.";
                        break;
                    case RegistrationResults.RegistrationStatus.RetryLimitExceeded:
                        Message = "The number of attempts to register the account has been exceeded.  Please contact your coordinator or supervisor.";
                        break;
                    case RegistrationResults.RegistrationStatus.ServerConnectionFailed:
                        Message = "A connection to the server couldn't be established.  Make sure you have an internet connection and try again.";
                        break;
                    case RegistrationResults.RegistrationStatus.UserNameAndPasswordValidated:
                        Message = "";
                        Phase = RegistrationPhase.Contact;
                        break;
                }
                // A non-blank server message replaces whatever text the switch chose, including
                // the empty string set on success.
                if (!String.IsNullOrWhiteSpace(results.Message))
                {
                    Message = results.Message;
                }
            }
            // A null property name makes bindings re-read every property, which also covers
            // FullName and the UIDs on Registration. IsRunning is cleared last, so submission is
            // re-enabled only after the results are visible.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(null);
                IsRunning = false;
            });
        }
        public short TermsOfUseVersion
        {
            get
            {
                return 1;
            }
        }
        public string TermsOfUse
        {
            get
            {
                return _TermsOfUse;

            }
        }
        /// <summary>
        /// Also raises DisplayMessage, since the visibility of the message area is derived from
        /// this text.
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                OnPropertyChanged("Message");
                OnPropertyChanged("DisplayMessage");
            }
        }
        /// <summary>
        /// Returns to the first step with an empty model and no message. The new model must be
        /// re-subscribed, or edits to it would stop refreshing the submit flags.
        /// </summary>
        public void Reset()
        {
            Message = "";
            Registration = new RegisterModel();
            Phase = RegistrationPhase.Credentials;
            IsRunning = false;
            Registration.PropertyChanged += Registration_PropertyChanged;
            OnPropertyChanged("Registration");
            NotifyAllChanges();
        }
        /// <summary>
        /// Heading text for the current step; any Phase value not listed yields an empty string.
        /// </summary>
        public string PhaseDescription
        {
            get
            {
                string retval = "";
                switch(_Phase)
                {
                    case RegistrationPhase.UserNameAndPassword:
                        retval = "Create Username and Password";
                        break;
                    case RegistrationPhase.Credentials:
                        retval = "Enter Access Code and Name";
                        break;
                    case RegistrationPhase.TermsOfUse:
                        retval = "Terms of Use";
                        break;
                    case RegistrationPhase.Contact:
                        retval = "Contact Information";
                        break;
                    case RegistrationPhase.Completion:
                        retval = "Registration Complete";
                        break;
                }
                return retval;
            }
        }
        /// <summary>
        /// Any edit to the model may change which submit buttons are enabled, so every derived
        /// property is re-raised whichever field changed.
        /// </summary>
        void Registration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyAllChanges();
        }
        /// <summary>
        /// The access code, first name and last name must each contain a non-whitespace character.
        /// </summary>
        public bool EnableSubmitCredentials
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Registration.AccessCode) && !String.IsNullOrWhiteSpace(Registration.FirstName) && !String.IsNullOrWhiteSpace(Registration.LastName);
            }
        }
        public bool IsCredentialMode
        {
            get
            {
                return Phase == RegistrationPhase.Credentials;
            }
        }
        public bool IsUserNameAndPasswordMode
        {
            get
            {
                return Phase == RegistrationPhase.UserNameAndPassword;
            }
        }
        public bool IsTermsOfUseMode
        {
            get
            {
                return Phase == RegistrationPhase.TermsOfUse;
            }
        }
        public bool IsCompleteMode
        {
            get
            {
                return Phase == RegistrationPhase.Completion;
            }
        }
        public bool IsContactMode
        {
            get
            {
                return Phase == RegistrationPhase.Contact;
            }
        }
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                _IsRunning = value;
                NotifyAllChanges();
            }
        }
        public bool IsWaiting
        {
            get
            {
                return !_IsRunning;
            }
        }
        /// <summary>
        /// Combined with !IsRunning so a second submission cannot start while one is pending.
        /// </summary>
        public bool CanSubmitCredentials
        {
            get
            {
                return EnableSubmitCredentials && !IsRunning;
            }
        }
        /// <summary>
        /// Requires a username of at least five characters after trimming and a password the model
        /// reports as valid. For example, " abcd " trims to four characters and fails. Unlike
        /// CanSubmitCredentials, this does not check IsRunning.
        /// </summary>
        public bool CanSubmitUserNameAndPassword
        {
            get
            {
                if (Registration == null)
                {
                    return false;
                }
                return !String.IsNullOrWhiteSpace(Registration.UserName) && Registration.UserName.Trim().Length > 4 &&
                    Registration.IsValidPassword ;
            }
        }
        /// <summary>
        /// Navigates to LoginPage as the new root. The continuation does nothing, and the task is
        /// not awaited, so the command returns at once.
        /// </summary>
        void GoToLogin()
        {
            RoutingService.NavigateTo("LoginPage", true).ContinueWith(x => 
            {
                return;
            });
        }
        /// <summary>
        /// Each name raised here is computed from Phase, IsRunning, Message or Registration. A new
        /// derived property must be added to this list, or bindings to it will not update.
        /// </summary>
        private void NotifyAllChanges()
        {
            OnPropertyChanged("EnableSubmitCredentials");
            OnPropertyChanged("IsCredentialMode");
            OnPropertyChanged("IsUserNameAndPasswordMode");
            OnPropertyChanged("IsTermsOfUseMode");
            OnPropertyChanged("IsContactMode");
            OnPropertyChanged("IsCompleteMode");
            OnPropertyChanged("IsRunning");
            OnPropertyChanged("IsWaiting");
            OnPropertyChanged("CanSubmitCredentials");
            OnPropertyChanged("CanSubmitUserNameAndPassword");
            OnPropertyChanged("Message");
            OnPropertyChanged("DisplayMessage");
            OnPropertyChanged("PhaseDescription");

        }
        /// <summary>
        /// True when Message contains a non-whitespace character.
        /// </summary>
        public bool DisplayMessage
        {
            get
            {
                return !String.IsNullOrWhiteSpace(_Message);
            }
        }
        #endregion
    }
}
