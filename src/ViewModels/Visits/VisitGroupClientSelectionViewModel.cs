/*
 * Drives a popup that adds another group client to a visit. A GroupClientSelectionMessage opens
 * it, stores the visit and an OnSaved callback, and LoadOptions builds one adapter for each
 * admission that the visit reports as not yet included. Choosing an option highlights only that
 * adapter. Save inserts a new VisitGroupClient, with its tasks initialized, into the local
 * database and invokes the callback. Close then clears every piece of state, including the visit
 * and the callback.
 */
using System.Windows.Input;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common;
using CommunityToolkit.Mvvm.Messaging;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    public class VisitGroupClientSelectionViewModel : BaseViewModel
    {
        private Visit _Visit;
        /// <summary>
        /// Invoked after a successful insert. Close clears it, so it runs at most once for each
        /// message.
        /// </summary>
        private Action _OnSaved;

        private bool _IsOpen;
        private bool _IsBusy;
        private List<GroupClientSelectionOptionAdapter> _Options;
        private GroupClientSelectionOptionAdapter _SelectedOption;

        public bool IsOpen
        {
            get => _IsOpen;
            set
            {
                // The guard skips notifications when the value is unchanged, and the busy and save
                // flags are refreshed whenever the popup opens or closes.
                if (_IsOpen != value)
                {
                    _IsOpen = value;
                    OnPropertyChanged("IsOpen");
                    OnPropertyChanged("IsBusy");
                    OnPropertyChanged("CanSave");
                    OnPropertyChanged("NotCanSave");
                }
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                SetProperty(ref _IsBusy, value);
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(NotCanSave));
            }
        }

        public List<GroupClientSelectionOptionAdapter> Options
        {
            get => _Options;
            set
            {
                _Options = value;
                OnPropertyChanged(nameof(Options));
                // NoOptions is computed from Options, so it is raised together with it.
                OnPropertyChanged(nameof(NoOptions));
            }
        }

        public GroupClientSelectionOptionAdapter SelectedOption
        {
            get => _SelectedOption;
            set
            {
                SetProperty(ref _SelectedOption, value);
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(NotCanSave));
                // Sets Selected true only on the adapter equal to the new selection, and null
                // clears all of them.
                Options?.ForEach(o =>
                {
                    o.Selected = o == SelectedOption;
                });
                OnPropertyChanged(nameof(Options));
            }
        }

        public bool CanSave => SelectedOption != null && !IsBusy;
        public bool NotCanSave => !CanSave;
        /// <summary>
        /// True only for a loaded but empty list. A null list, before loading or after Close,
        /// counts as neither empty nor filled, so the empty message stays hidden.
        /// </summary>
        public bool NoOptions => Options != null && !Options.Any();


        public VisitGroupClientSelectionViewModel()
        {
            // The handler is synchronous, so the options are loaded before the message send
            // returns.
            WeakReferenceMessenger.Default.Register<GroupClientSelectionMessage>(this, (r, m) => {
                this.IsOpen = true;
                _Visit = m.Visit;
                _OnSaved = m.OnSaved;
                LoadOptions();
            });
        }

        public ICommand SaveCommand => new Command(() => Save());

        private void Save()
        {
            IsBusy = true;

            // Tasks are initialized before the insert so that the stored record already includes
            // them.
            var vgc = new VisitGroupClient(_Visit, SelectedOption.Admission);
            vgc.InitializeTasks();
            VisitGroupClientFactory.Insert(Database, vgc);
            // Called before Close because Close sets the callback to null.
            _OnSaved?.Invoke();
            Close();
        }

        public ICommand CancelCommand => new Command(Close);
        private void Close()
        {
            this.IsOpen = false;
            SelectedOption = null;
            Options = null;
            // Dropping the visit and callback means a later Save needs a new message first.
            _Visit = null;
            _OnSaved = null;
            IsBusy = false;
        }

        private void LoadOptions()
        {
            ClientFactory.GetGroupClients(Database, _Visit.ClientUID, _Visit.EnterpriseUID);
            // Builds one adapter per admission. A null collection leaves Options null, and
            // NoOptions then reads false.
            Options = _Visit.GroupClientsNotIncludedInThisVisit?.Select(c => new GroupClientSelectionOptionAdapter(c)).ToList();
        }
    }

    /// <summary>
    /// Wraps one admission as a selectable row that shows the client's full name and a highlight.
    /// </summary>
    public class GroupClientSelectionOptionAdapter : BaseViewModel
    {
        public Models.Clients.AdmissionInfo Admission { get; private set; }
        private bool _Selected;

        public GroupClientSelectionOptionAdapter(Models.Clients.AdmissionInfo admission)
        {
            Admission = admission;
        }

        public string ClientName => Admission.FullName;

        public bool Selected
        {
            get => _Selected;
            set
            {
                SetProperty(ref _Selected, value);
                OnPropertyChanged(nameof(SelectedText));
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Unselected rows get a null colour.
        /// </summary>
        public Microsoft.Maui.Graphics.Color BackgroundColor => Selected ? Microsoft.Maui.Graphics.Colors.LightGray : null;

        public string SelectedText => Selected.ToString();
    }
}
