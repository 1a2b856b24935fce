/*
 * Drives the screen for one care visit under electronic visit verification. It holds one Visit in
 * the private _Visit field, and almost every bound property derives its value from that visit's
 * EVVState. A visit comes from VisitFactory through the VisitID query value, from
 * VisitService.CurrentVisit, or is built new from a schedule item or a chosen care plan;
 * SelectCarePlan inserts it as Started and records the start GPS in the background. Ending runs
 * EndVisit, then CompleteEndVisit and CompleteEndVisit2, then the confirmation popup, Confirm and
 * EndVisitConfirmed, which stores the end GPS and end time and then either opens the signature
 * page or saves, syncs and returns to the main page. Geofence checks compare device coordinates
 * with client addresses in feet, and most state changes finish with OnPropertyChanged(null) so the
 * view re-reads every binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxnoTo.EltaNix.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Account;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Common.Extensions;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common;
using Location = Microsoft.Maui.Devices.Sensors.Location;
using Microsoft.Maui.ApplicationModel;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Location;
using Microsoft.Maui.Controls;
using Splat;
using IxnoTo.EltaNix.Services.Routing;
using IxnoTo.EltaNix.Views.Visits;
using Task = System.Threading.Tasks.Task;

namespace IxnoTo.EltaNix.ViewModels.Visits;

/// <summary>
/// Shell navigation copies the VisitID query parameter into the VisitID property. Its setter parses
/// the text with the Guid constructor, so a missing or malformed value throws there rather than
/// leaving an empty id.
/// </summary>
[QueryProperty(nameof(VisitID), nameof(VisitID))]
public class VisitDetailViewModel : BaseViewModel<Guid>, IVisitDetailViewModel
{
    /// <summary>
    /// Raised once at the very end of Initialize, after the visit, task codes and bindings are all
    /// in place.
    /// </summary>
    public event EventHandler InitializationCompleted;
    /// <summary>
    /// Raised only when ShowConfirmPopup changes from false to true, so setting it to true while
    /// the popup is already shown does not raise it a second time.
    /// </summary>
    public event EventHandler ConfirmationRequested;
    /// <summary>
    /// Base unit for TaskListHeightRequest; the height of each task kind is a multiple of this
    /// value.
    /// </summary>
    public int RowHeight { get; set; } = 50;

    /// <summary>
    /// Estimates the pixel height of the task list from the kinds of task in the visit. With
    /// RowHeight 50 and tasks of kind Narrative, Numeric, Task and Task, the result is 100 + 300 +
    /// 100 + 50 + 50 = 600. Task types not named in the switch add nothing. With no visit the
    /// result is RowHeight alone, while a visit with no tasks gives the 100 base.
    /// </summary>
    public int TaskListHeightRequest
    {
        get
        {
            if(_Visit == null) return RowHeight;
            int retval = 100;
            if(_Visit != null && _Visit.TaskCodes != null)
            {
                foreach (VisitTask item in _Visit.TaskCodes)
                {
                    switch (item.TaskType)
                    {
                        case AdmissionCarePlanTask.TaskTypes.Narrative:
                            retval += RowHeight * 6;
                            break;
                        case AdmissionCarePlanTask.TaskTypes.Numeric:
                        case AdmissionCarePlanTask.TaskTypes.Duration:
                            retval += RowHeight * 2;
                            break;
                        case AdmissionCarePlanTask.TaskTypes.Task:
                            retval += RowHeight;
                            break;
                    }
                }
            }

            return retval;
        }
    }

    //Properties and Fields
    Guid _VisitID = Guid.Empty;
    /// <summary>
    /// Returns the field as it stands, with no loading. CurrentVisit is the accessor that loads or
    /// creates a visit on demand.
    /// </summary>
    public Visit Visit { get { return _Visit; } }
    /// <summary>
    /// Lazily cached schedule item. The cache is dropped whenever its ScheduleItemUID no longer
    /// matches the visit's, so a visit switch never shows a stale item. When the visit's
    /// ScheduleItemUID is positive but GetScheduleItem returns null, the lookup runs again on every
    /// read.
    /// </summary>
    public ScheduleItem ScheduleItem
    {
        get
        {
            if (_ScheduleItem?.ScheduleItemUID != Visit?.ScheduleItemUID)
            {
                _ScheduleItem = null;
            }
            if(_ScheduleItem == null)
            {
                if(Visit?.ScheduleItemUID > 0)
                {
                    _ScheduleItem = Visit.GetScheduleItem();
                }
            }
            return _ScheduleItem;
        }
    }
    public bool HasScheduleItem
    {
        get
        {
            return ScheduleItem != null;
        }
    }
    /// <summary>
    /// Formats the scheduled window as start and end on a 12-hour clock, for example "9:00 AM -
    /// 5:00 PM". A missing start or end date leaves that side empty but keeps the dash.
    /// </summary>
    public string ScheduledTime
    {
        get
        {
            if (!HasScheduleItem) return null;
            return $"{ScheduleItem.StartDate?.ToString("h:mm tt")} - {ScheduleItem.EndDate?.ToString("h:mm tt")}";
        }
    }

    /// <summary>
    /// String wrapper over _VisitID so the navigation query can set it. CurrentVisit compares
    /// _Visit.Id with this id to decide whether it must reload.
    /// </summary>
    public string VisitID
    {
        get { return _VisitID.ToString(); }
        set { _VisitID = new Guid(value); }
    }
    public bool ShowExceptionTypes { get; set; } = false;
    private bool _IsRunning = false;
    /// <summary>
    /// Busy flag that gates EndVisit and CompleteEndVisit2 against re-entry. A change event is
    /// raised only when the value actually changes; IsIdle is derived from it and is refreshed only
    /// when a broad OnPropertyChanged(null) follows.
    /// </summary>
    public bool IsRunning
    {
        get { return _IsRunning; }
        set
        {
            if (_IsRunning != value)
            {
                _IsRunning = value;
                OnPropertyChanged(nameof(IsRunning));
            }
        }
    }
    /// <summary>
    /// Cached care plan of the current visit. The cache is discarded when there is no visit, when
    /// its UID differs from the visit's positive AdmissionCarePlanUID, or when the visit has no
    /// plan UID but the cache holds a real one. A factory miss caches a placeholder with UID -1.
    /// For a visit with UID 0 the placeholder survives later reads; for a visit with UID 5 it
    /// mismatches, so the lookup repeats on each read.
    /// </summary>
    public AdmissionCarePlan AdmissionCarePlan
    {
        get
        {
            if (_AdmissionCarePlan != null)
            {
                if (_Visit != null)
                {
                    if (_Visit.AdmissionCarePlanUID > 0)
                    {
                        if (_AdmissionCarePlan.AdmissionCarePlanUID != _Visit.AdmissionCarePlanUID)
                        {
                            _AdmissionCarePlan = null;
                        }
                    }
                    else
                    {
                        if (_AdmissionCarePlan.AdmissionCarePlanUID > 0)
                        {
                            _AdmissionCarePlan = null;
                        }
                    }
                }
                else
                {
                    _AdmissionCarePlan = null;
                }
            }
            if (_AdmissionCarePlan == null && _Visit != null)
            {
                _AdmissionCarePlan = AdmissionCarePlanFactory.GetForAdmissionCarePlanUID(Database, _Visit.AdmissionCarePlanUID, _Visit.EnterpriseUID);
                if(_AdmissionCarePlan == null)
                {
                    _AdmissionCarePlan = new AdmissionCarePlan()
                    {
                        AdmissionCarePlanUID = -1
                    };
                }
                // Raises a change notification from inside the getter, so dependent bindings
                // re-read after a lazy load or reload.
                OnPropertyChanged(nameof(AdmissionCarePlan));
            }
            return _AdmissionCarePlan;
        }
    }

    /// <summary>
    /// Reads the backing field directly and never triggers a load, so it stays false until
    /// something has read AdmissionCarePlan at least once.
    /// </summary>
    public bool HasCareSummary
    {
        get
        {
            return _AdmissionCarePlan?.HasCareSummary ?? false;
        }
    }
    /// <summary>
    /// Goes through the AdmissionCarePlan getter, so reading it can load the plan. It is false when
    /// the plan is missing or does not track travel time.
    /// </summary>
    public bool ShowTravelTime {  get {  return AdmissionCarePlan != null && AdmissionCarePlan.ShouldTrackTravelTime; } }
    public string TravelTimeLabel
    {
        get
        {
            if(AdmissionCarePlan != null) return AdmissionCarePlan.TravelTimeLabel;
            return "";
        }
    }
    public bool ShowMileage { get {  return AdmissionCarePlan != null && AdmissionCarePlan.ShouldTrackMileage; } }
    public MobileSupport Enterprise
    {
        get
        {
            return _Enterprise;
        }
    }
    /// <summary>
    /// Holds a UTC timestamp. EndVisitConfirmSignature and CompleteEndVisit2 set it from
    /// DateTime.UtcNow, and it becomes the visit's end time in EndVisitConfirmed.
    /// </summary>
    public DateTime? ConfirmTime
    {
        get
        {
            return _ConfirmTime;
        }
        set
        {
            _ConfirmTime = value;
        }
    }
    /// <summary>
    /// Hiding or showing the popup also switches ShowVisitDetail, EnableComplete and EnableEnd,
    /// which all return false while it is shown.
    /// </summary>
    public bool ShowConfirmPopup
    {
        get
        {
            return _ShowConfirmationPopup;
        }
        set
        {
            if(_ShowConfirmationPopup != value)
            {
                _ShowConfirmationPopup = value;
                if (value)
                {
                    ConfirmationRequested?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
    public ConfirmType ConfirmPopupType { get; set; }
    public Client CurrentClient
    {
        get
        {
            return _CurrentClient;
        }
    }
    /// <summary>
    /// Chooses which GPS text the view shows. While a visit is being picked, is running, is ending
    /// or was cancelled, it shows CurrentGPSDescription, which CalculateGeofence fills with
    /// in-range or out-of-range text. For every other state, such as Completed or a pending
    /// signature, it shows the recorded end description.
    /// </summary>
    public string CurrentGPSCoordinates
    {
        get { 
            string retval = "";
            if(_Visit != null)
            {
                switch(_Visit.EVVState)
                {
                    case Visit.EVVStates.SelectClient:
                    case Visit.EVVStates.SelectCarePlan:
                    case Visit.EVVStates.Started:
                    case Visit.EVVStates.Ending:
                    case Visit.EVVStates.Cancelled:
                        retval = _Visit.CurrentGPSDescription;
                        break;
                    default:
                        retval = _Visit.EndGPSDescription;
                        break;
                }
            }
            return retval;
        }
    }

    /// <summary>
    /// One token source shared by all location requests from this view model. Dispose cancels it
    /// and nothing here creates a new one, so location calls made afterwards receive an
    /// already-cancelled token.
    /// </summary>
    CancellationTokenSource _CancellationToken = new CancellationTokenSource();
    /// <summary>
    /// Backing list for the clock-time modification pickers. The entry with ID 0 means no reason
    /// chosen, which EnableEnd treats as incomplete.
    /// </summary>
    ObservableCollection<PicklistItem> _ModificationReasons = new ObservableCollection<PicklistItem>();



    //Commands
    public ICommand EndVisitCommand { get; private set; }
    public ICommand CompleteEndVisitCommand { get; private set; }
    public ICommand CancelVisitCommand { get; private set; }
    public ICommand OpenClientCommand { get; private set; }
    public ICommand SelectClientCommand { get; private set; }
    public ICommand ChangeVisitCommand {  get; private set; }
    public ICommand OpenSignatureCommand { get; private set; }
    public ICommand ToggleMoreCommand { get; private set; }
    public ICommand ToggleModifyClockInCommand { get; private set; }
    public ICommand ToggleModifyClockOutCommand { get; private set; }
    public ICommand ConfirmCancelCommand { get; private set; }
    public ICommand ConfirmOKCommand { get; private set; }
    public ICommand EditGroupClientCommand { get; private set; }
    public ICommand AddGroupClientCommand { get; private set; }
    public ICommand EditScoreTaskCommand { get; private set; }
    public ICommand ConfirmNoCommand { get; private set; }
    public ICommand ConfirmYesCommand { get; private set; }

    /// <summary>
    /// Builds every command, publishes the toolbar menu, seeds the modification reasons and loads
    /// the enterprise settings. It needs AuthenticationService.CurrentUser to be set, because the
    /// enterprise UID is read from it.
    /// </summary>
    public VisitDetailViewModel()
    {
        EndVisitCommand = new RelayCommand(
            async () => {
                await EndVisit();
            },
            () => { return true; }
            );

        CancelVisitCommand = new RelayCommand(
            async () => {
                await CancelVisit();
            },
            () => { return true; }
            );

        CompleteEndVisitCommand = new RelayCommand(
            async () => {
                await CompleteEndVisit();
            },
            () => { return true; }
            );

        OpenClientCommand = new Command(
            () => {
                OpenClient();
            },
            () => { return true; }
            );

        ChangeVisitCommand = new RelayCommand(
        async () =>
        {
            await ChangeVisit();
        },
        () => { return true; }
        );

        ToggleMoreCommand = new RelayCommand(
            () => {
                ToggleMoreMenu();
            },
            () => { return true; }
            );

        OpenSignatureCommand = new RelayCommand(
            OpenSignature,
            () => { return true; }
            );

        ToggleModifyClockInCommand = new RelayCommand(
            () => {
                ToggleModifyStartTime();
            },
            () => { return true; }
            );

        ToggleModifyClockOutCommand = new RelayCommand(
            () => {
                ToggleModifyEndTime();
            },
            () => { return true; }
            );

        ConfirmCancelCommand = new RelayCommand(
            () => {
                ConfirmCancel();
            },
            () => { return true; });

        ConfirmOKCommand = new RelayCommand(
            () => {
                Confirm();
            },
            () => { return true; });

        ConfirmNoCommand = new RelayCommand(
            () => {
                ConfirmNo();
            },
            () => { return true; });

        ConfirmYesCommand = new RelayCommand(
            () =>
            {
                Confirm();
            },
            () => { return true; });

        EditGroupClientCommand = new Command<Guid>(
            (id) =>
            {
                EditGroupClient(id);
            },
            (id) =>
            {
                return true;
            });

        AddGroupClientCommand = new Command(
            () =>
            {
                // Hands the visit to the group-client picker with Initialize as the save callback,
                // so the visit and its task codes are reloaded after a group client is added.
                var message = new GroupClientSelectionMessage { Visit = _Visit, OnSaved = Initialize };
                WeakReferenceMessenger.Default.Send(message);
            });

        // Takes a tuple of visit, task and score label and wraps it in a VisitScoreTaskViewModel
        // that is broadcast for the scoring editor.
        EditScoreTaskCommand = new Command<(Visit, VisitTask, ScoreLabelVM)>(
            (x) => {
                EditScoreTask(new VisitScoreTaskViewModel(x.Item1, x.Item2, x.Item3));
            });

        ActivateMenu();

        //Modification Reasons
        _ModificationReasons.Add(new PicklistItem(0, ""));
        // IDs 1 to 4 are the values stored in ModificationStartReason and ModificationEndReason;
        // the Selected…Reason properties map them back to these entries by ItemID.
        _ModificationReasons.Add(new PicklistItem(1, "Forgot To Clock In/Out"));
        _ModificationReasons.Add(new PicklistItem(2, "Different location"));
        _ModificationReasons.Add(new PicklistItem(3, "Technical Issues"));
        _ModificationReasons.Add(new PicklistItem(4, "Other"));


        // Enterprise settings supply the geofence range, the outside-fence policy and the edit
        // permission. A missing record is replaced by a default MobileSupport, so _Enterprise is
        // never null when later getters dereference it.
        int enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;
        MobileSupport support = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);
        _Enterprise = support != null ? support : new MobileSupport();

        _IsRunning = false;
        OnPropertyChanged(null);


        // Any saved score task refreshes every binding, because scores can change the task list
        // height and the enable flags. WeakReferenceMessenger keeps only a weak reference to this
        // recipient.
        WeakReferenceMessenger.Default.Register<VisitTaskScoreSavedMessage>(this, (r, m) =>
        {

            OnPropertyChanged(null);
        });
    }

    /// <summary>
    /// Navigates to the editor for one group client. It does nothing when the id is not among the
    /// visit's GroupClients or when the visit has no Id. The route carries both the group client id
    /// and the visit id as query parameters, and the loop stops at the first match.
    /// </summary>
    private async void EditGroupClient(Guid visitGroupClientID)
    {
        foreach (VisitGroupClient vgc in _Visit.GroupClients)
        {
            if (vgc.Id == visitGroupClientID)
            {
                await MainThread.InvokeOnMainThreadAsync(async () => 
                {
                    if (_Visit.Id != Guid.Empty)
                    {
                        string page = $"VisitGroupClientPage?Id={visitGroupClientID}&VisitId={_Visit.Id}";
                        await RoutingService.NavigateTo(page);
                    }
                });
                break;
            }
        }
    }

    /// <summary>
    /// Broadcasts the score-task view model on the default messenger; a listener elsewhere is
    /// expected to open the editor for it.
    /// </summary>
    private void EditScoreTask(VisitScoreTaskViewModel vm)
    {
        WeakReferenceMessenger.Default.Send(vm);
    }

    /// <summary>
    /// Replaces the visit, refreshes all bindings, then asks the visit itself to raise its own
    /// change notifications.
    /// </summary>
    internal void SetVisit(Visit visit)
    {
        _Visit = visit;
        NotifyPropertyChanged();
        _Visit.NotifyPropertyChanged();
    }

    void NotifyPropertyChanged()
    {
        OnPropertyChanged(null); //Notify everything
    }

    /// <summary>
    /// Closing the popup with Cancel leaves the visit untouched; only the flags and bindings are
    /// refreshed.
    /// </summary>
    void ConfirmCancel()
    {
        ShowConfirmPopup = false;
        OnPropertyChanged(null);
    }
    public bool NotShowExceptionTypes
    {
        get { return !ShowExceptionTypes; }
    }

    /// <summary>
    /// The No answer keeps the popup open and reveals the exception-type choices instead of ending
    /// the visit.
    /// </summary>
    void ConfirmNo()
    {
        ShowExceptionTypes = true;
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Shared by the OK and Yes buttons. It closes the popup, marks the model busy and queues
    /// EndVisitConfirmed on the thread pool, so the button handler returns at once while GPS lookup
    /// and saving run in the background.
    /// </summary>
    void Confirm()
    {
        ShowConfirmPopup = false;
        IsRunning = true;
        OnPropertyChanged(null);
        System.Threading.ThreadPool.QueueUserWorkItem( async o => await EndVisitConfirmed() );
    }

    /// <summary>
    /// Re-reads the visit by _VisitID and publishes it as the service's current visit. Task codes
    /// are rebuilt from the matching admission care plan only when the list exists and is empty; a
    /// null list makes the ?.Count test false and skips the rebuild.
    /// </summary>
    public void ReloadVisit()
    {
        _Visit = VisitFactory.GetVisitForTransactionID(Database, _VisitID);
        VisitService.CurrentVisit = _Visit;
        if (_Visit.TaskCodes?.Count == 0)
        {
            var admission = AdmissionFactory.GetForAdmissionUID(Database, _Visit.AdmissionUID, AuthenticationService.CurrentUser.EnterpriseUID);
            if (admission != null)
            {
                foreach (AdmissionCarePlan cp in admission.CarePlansDB)
                {
                    if (cp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(cp);
                        break;
                    }
                }
            }
        }

        OnPropertyChanged(null);
    }
    /// <summary>
    /// True only while Initialize runs, so TaskCodesChanged does not write to the database for
    /// changes made during loading.
    /// </summary>
    bool _Initializing = false;
    /// <summary>
    /// Counts how often Refresh has re-read the visit to pick up its sync version; Refresh stops
    /// re-reading after 10 attempts.
    /// </summary>
    public short _RefreshAttempts = 0;
    private ScheduleItem _ScheduleItem;

    /// <summary>
    /// Loads the visit for _VisitID, falling back to VisitService.CurrentVisit and then to a new
    /// empty Visit, so _Visit is never null afterwards. The enterprise settings are reloaded on
    /// every call. For a visit still in SelectClient state, the start GPS lookup runs and IsRunning
    /// is cleared in its continuation; otherwise IsRunning is cleared at once.
    /// </summary>
    public void Initialize()
    {
        _Initializing = true;
        IsRunning = true;

        
        int enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;
        MobileSupport support = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);
        ShowExceptionTypes = false;

        if (support != null)
        {
            _Enterprise = support;
        }
        else
        {
            _Enterprise = new MobileSupport();
        }

        Visit visit = VisitFactory.GetVisitForTransactionID(Database, _VisitID);

        if (visit == null)
        {
            Visit currentVisit = VisitService.CurrentVisit;
            
            if (currentVisit != null)
            {
                visit = currentVisit;
            }
            else
            {
                visit = new Visit();
            }
        }

        VisitService.CurrentVisit = visit;
        _Visit = visit;
        ConfirmTime = null;
        ShowConfirmPopup = false;

        if (visit.EVVState == Visit.EVVStates.SelectClient)
        {
            VisitService.LookupGPSOnStart(visit).ContinueWith(x => { IsRunning = false; });
        }
        else
        {
            IsRunning = false;
        }



        // Task codes are rebuilt when the list exists but is empty, or when a group visit has no
        // group-client list yet.
        if (_Visit.TaskCodes?.Count == 0 || (_Visit.GroupClients == null && _Visit.IsGroup))
        {
            var admission = AdmissionFactory.GetForAdmissionUID(Database, _Visit.AdmissionUID, AuthenticationService.CurrentUser.EnterpriseUID);
            if (admission != null)
            {
                foreach (AdmissionCarePlan cp in admission.CarePlansDB)
                {
                    if (cp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(cp);
                        break;
                    }
                }
            }
        }

        // The broad refresh runs while _Initializing is still true. The flag is then cleared, and
        // EnableComplete and CurrentVisit are raised again so they are re-read with the flag off.
        OnPropertyChanged(null);
        _Initializing = false;
        OnPropertyChanged(nameof(EnableComplete));
        OnPropertyChanged(nameof(CurrentVisit));

        InitializationCompleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Creates a blank visit for the signed-in worker in SelectClient state. SetTaskCodes goes
    /// through CurrentVisit, but a new visit has AdmissionUID 0 in normal use, so no task codes are
    /// set until a care plan is chosen.
    /// </summary>
    public void InitializeNew()
    {
        ShowExceptionTypes = false;
        _Visit = new Visit();
        _Visit.InitializeWorker(AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.FirstName, AuthenticationService.CurrentUser.LastName, AuthenticationService.CurrentUser.EnterpriseUID);
        _Visit.EVVState = Visit.EVVStates.SelectClient;
        ConfirmTime = null;
        ShowConfirmPopup = false;

        SetTaskCodes();


        OnPropertyChanged(null);
    }

    /// <summary>
    /// Builds and starts a visit from a schedule item. The visit copies the item's client,
    /// admission and Id, so the visit and the schedule item share one Id. The care plan is matched
    /// on CarePlanUID among the admission's plans; the first match is started through
    /// SelectCarePlan, and the item is saved as Started on this device. When the item is missing,
    /// _Visit is left unchanged and returned.
    /// </summary>
    public async Task<Visit> InitializeFromSchedule(Guid scheduleItemID)
    {
        ShowExceptionTypes = false;

        bool found = false;
        ScheduleItem item = ScheduleItemFactory.GetForScheduleItemID(Database, scheduleItemID);
        if (item != null)
        {
            _Visit = new Visit();
            _Visit.InitializeWorker(AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.FirstName, AuthenticationService.CurrentUser.LastName, AuthenticationService.CurrentUser.EnterpriseUID);
            _Visit.ClientUID = item.ClientUID;
            _Visit.AdmissionUID = item.AdmissionUID;
            _Visit.AdmissionCarePlanUID = 0;
            _Visit.CarePlan = item.CarePlanDescription;
            _Visit.ClientName = item.ClientName;
            _Visit.Id = item.Id;
            _Visit.ScheduleItemUID = item.ScheduleItemUID;
            Admission admission = AdmissionFactory.GetForAdmissionUID(Database, _Visit.AdmissionUID, _Visit.EnterpriseUID);
            if (admission != null)
            {
                foreach (var cp in admission.CarePlansDB)
                {
                    if (cp.CarePlanUID == item.CarePlanUID)
                    {
                        _Visit.EVVState = Visit.EVVStates.Started;
                        await SelectCarePlan(cp);
                        item.ScheduleStatus = ScheduleItem.ScheduleStatuses.Started;
                        item.StartedThisDevice = true;
                        ScheduleItemFactory.Save(Database, item);
                        found = true;
                        break;
                    }
                }
            }


            ConfirmTime = null;
            ShowConfirmPopup = false;
        }

        if (!found)
        {
            // Shown when the schedule item, its admission or a matching care plan is absent
            // locally.
            ShowMessage("The care plan could not be found on this device.  Please refresh and try to start the visit again.", "Start Visit");
        }

        // The backing field is cleared directly, so no IsRunning change notification is raised
        // here.
        _IsRunning = false;
        return _Visit;
    }

    /// <summary>
    /// Returns the first client address whose running minimum distance falls within range. The
    /// client is reused from the cache only when its UID matches the visit. The range is the
    /// client's override, or else the enterprise GPSMaxRange. With a 500 ft range and addresses at
    /// 1,200 ft and 300 ft, the first leaves the minimum at 1,200 and the second brings it to 300,
    /// so the second address is returned. The result is null when none is in range or the client is
    /// missing.
    /// </summary>
    public async Task<ClientAddress> LookupAddress(GeoCoords coordinates)
    {
        ClientAddress retval = null;

        Client client = null;
        if (_CurrentClient == null || _CurrentClient.ClientUID != CurrentVisit.ClientUID)
        {
            client = await Task.Run(() => ClientFactory.GetClient(Database, CurrentVisit.ClientUID, CurrentVisit.EnterpriseUID));
        }
        else
        {
            client = _CurrentClient;
        }

        if (client != null)
        {
            long currentFeet = long.MaxValue;
            long currentDist = -1;
            List<ClientAddress> addresses = await Task.Run(() => client.GetAddresses(Database));
            foreach (ClientAddress address in addresses)
            {
                if (address.HasGeoLocation)
                {
                    currentDist = LocationHelper.GetDistanceInFeet(
                        new Location
                        (
                            Convert.ToDouble(address.Latitude),
                            Convert.ToDouble(address.Longitude)
                        ),
                        new Location
                        (
                            coordinates.Latitude,
                            coordinates.Longitude
                        ));
                    if (currentDist < currentFeet)
                    {
                        currentFeet = currentDist;
                    }
                }
                // The range test runs after every address, including ones with no coordinates. An
                // address without coordinates cannot be returned while the minimum is still
                // long.MaxValue, and the loop stops as soon as the minimum is within range.
                if (currentFeet <= (client?.OverrideGPSMaxRangeFeet ?? _Enterprise.GPSMaxRange))
                {
                    retval = address;
                    break;
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Gets the device location once, then sets each client's distance, in-range flag and distance
    /// text. With currentVisitOnly set, it works on the visit's client (reloading and caching it on
    /// a mismatch) and also writes the visit's CurrentGPSDescription. Otherwise it works on the
    /// loaded case-assignment clients. It always returns true; a disabled location service is
    /// reported through the description only.
    /// </summary>
    public async Task<bool> CalculateGeofence(bool currentVisitOnly)
    {
        List<Client> clients = new List<Client>();
        int clientID = 0;
        int enterpriseID = 0;
        int maxDistance = 0;


        if (currentVisitOnly)
        {
            if(_CurrentClient == null || _CurrentClient.ClientUID != CurrentVisit.ClientUID)
            {
                Client client = ClientFactory.GetClient(Database, CurrentVisit.ClientUID, CurrentVisit.EnterpriseUID);
                _CurrentClient = client;
                clientID = client?.ClientUID ?? 0;
                enterpriseID = client?.EnterpriseUID ?? 0;
            }
            if (_CurrentClient != null)
            {
                clients.Add(_CurrentClient);
                clientID = _CurrentClient.ClientUID;
                enterpriseID = _CurrentClient.EnterpriseUID;
            }
        }
        else
        {
            if(_Clients != null)
            {
                foreach (Client client in _Clients)
                {
                    clients.Add(client);
                }
            }
            
        }

        // A client id and range are passed to the location service only in single-client mode with
        // a known client; the all-clients path passes zeros.
        if(clientID > 0)
        {
            maxDistance = _CurrentClient?.OverrideGPSMaxRangeFeet ?? GetMobileSupport(enterpriseID).GPSMaxRange;
        }

        var geoCoords = await GetLocation(true, clientID, enterpriseID, maxDistance);

        if(geoCoords.IsEnabled)
        {
            long currentFeet = long.MaxValue;
            long currentDist = -1;
            foreach (Client client in clients)
            {
                // The minimum is reset for each client so distances do not carry over. The address
                // loop stops early once a client is within its range.
                currentFeet = long.MaxValue;
                int maxRange = client?.OverrideGPSMaxRangeFeet ?? _Enterprise.GPSMaxRange;
                var addresses = client.GetAddresses(Database);
                foreach (ClientAddress address in addresses)
                {
                    if (address.HasGeoLocation)
                    {
                        currentDist = LocationHelper.GetDistanceInFeet(
                            new Location
                            (
                                Convert.ToDouble(address.Latitude),
                                Convert.ToDouble(address.Longitude)
                            ),
                            new Location
                            (
                                geoCoords.Latitude,
                                geoCoords.Longitude
                            ));
                        if (currentDist < currentFeet)
                        {
                            currentFeet = currentDist;
                        }
                    }
                    if (currentFeet <= maxRange)
                    {
                        break;
                    }
                }
                client.GeofenceDistance = currentFeet;
                client.IsInRange = currentFeet <= maxRange;
                if (currentFeet <= maxRange)
                {
                    client.IsInRange = true;
                    client.DistanceToRange = "0 (ft)";
                }
                else
                {
                    client.IsInRange = false;
                    // Turns the shortfall into display text. With maxRange 500: a nearest address
                    // at 800 ft leaves 300, shown as "300 (ft)"; at 10,500 ft it leaves 10,000,
                    // above 2,640 (half a mile), shown as 10000/5280, or "1.89 (miles)". With no
                    // geolocated address the distance stays near long.MaxValue, above 2,640,000,
                    // and shows "No Address".
                    decimal remainingDist = Convert.ToDecimal(currentFeet - maxRange);
                    if (remainingDist > 2640)
                    {
                        if (remainingDist > 2640000)
                        {
                            client.DistanceToRange = "No Address";
                        }
                        else
                        {
                            client.DistanceToRange = (remainingDist / 5280M).ToString("###,###,##0.00") + " (miles)";
                        }
                    }
                    else
                    {
                        client.DistanceToRange = remainingDist.ToString("###,##0") + " (ft)";
                    }

                }
                if(currentVisitOnly && _Visit != null)
                {
                    if (client.IsInRange)
                    {
                        _Visit.CurrentGPSDescription = "In Range";
                    }
                    else
                    {
                        _Visit.CurrentGPSDescription = $"Out of Range: {client.DistanceToRange}";
                    }
                }
            }
            // This method often runs inside Task.Run, so the broad refresh is posted to the main
            // thread for the UI bindings.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(null);
            });
        }
        else
        {
            if(currentVisitOnly && _Visit != null)
            {
                // Only the single-client mode reports a disabled location service, by writing this
                // text to the visit.
                _Visit.CurrentGPSDescription = "Location Services Not Enabled";
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged(null);
                });
            }
        }
        return true;
    }

    #region Properties

    public ObservableCollection<PicklistItem> ModificationReasons
    {
        get
        {
            return _ModificationReasons;
        }
    }

    /// <summary>
    /// Maps the stored reason ID to its picklist entry. The getter returns null when there is no
    /// visit or no entry matches. The setter stores the entry's ItemID, or 0 when set to null,
    /// which EnableEnd reads as no reason chosen.
    /// </summary>
    public PicklistItem SelectedModifiedStartReason
    {
        get
        {
            if (_Visit != null)
            {
                foreach (PicklistItem picklistItem in _ModificationReasons)
                {
                    if (picklistItem.ItemID == _Visit.ModificationStartReason)
                    {
                        return picklistItem;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }            
        }
        set
        {
            if (_Visit != null)
            {
                if (value != null)
                {
                    _Visit.ModificationStartReason = value.ItemID;
                }
                else
                {
                    _Visit.ModificationStartReason = 0;
                }

                OnPropertyChanged(null);
            }
        }
    }

    /// <summary>
    /// Same mapping as SelectedModifiedStartReason, but for the end-time reason. A null selection
    /// stores 0 and so blocks EnableEnd while the end time is marked modified.
    /// </summary>
    public PicklistItem SelectedModifiedEndReason
    {
        get
        {
            if (_Visit != null)
            {
                foreach (PicklistItem picklistItem in _ModificationReasons)
                {
                    if (picklistItem.ItemID == _Visit.ModificationEndReason)
                    {
                        return picklistItem;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (_Visit != null)
            {
                if (value != null)
                {
                    _Visit.ModificationEndReason = value.ItemID;
                }
                else
                {
                    _Visit.ModificationEndReason = 0;
                }

                OnPropertyChanged(null);
            }
        }
    }

    /// <summary>
    /// Guidance text for the visit's current state. In Started it depends on HasTaskCodes, which is
    /// Visit.IsValid: once the documentation is valid, it asks for the missing client or worker
    /// signature, or else for upload. States not listed produce an empty string, which turns
    /// HasInfoText off.
    /// </summary>
    public string InfoText
    {
        get
        {
            string retval = "";
            if (_Visit != null)
            {
                switch (_Visit.EVVState)
                {
                    case Visit.EVVStates.Cancelled:
                        retval = "This visit has been cancelled and cannot be changed";
                        break;
                    case Visit.EVVStates.Completed:
                        retval = "This visit has been completed and can no longer be changed.";
                        break;
                    case Visit.EVVStates.Ending:
                        retval = "This visit is ending.";
                        break;
                    case Visit.EVVStates.NoEVV:
                        retval = "This visit was not started on a mobile device and cannot be modified.";
                        break;
                    case Visit.EVVStates.PendingClientSignature:
                        if (_Visit.HasClientSignature)
                        {
                            retval = "Click the upload button to complete the visit.";
                        }
                        else
                        {
                            retval = "A Client signature is required before the visit can be completed.";
                        }
                        break;
                    case Visit.EVVStates.PendingWorkerSignature:
                        if (_Visit.HasWorkerSignature)
                        {
                            retval = "Click the upload button to complete the visit.";
                        }
                        else
                        {
                            retval = "A Worker signature is required before the visit can be completed.";
                        }
                        break;
                    case Visit.EVVStates.SelectCarePlan:
                        retval = "Select the care plan to start the visit.";
                        break;
                    case Visit.EVVStates.SelectClient:
                        retval = "Select the client to start the visit.";
                        break;
                    case Visit.EVVStates.Started:
                        if (HasTaskCodes())
                        {
                            if (IsWaitingOnClientSignature)
                            {
                                retval = "Click the end visit button and capture the client signature.";
                            }
                            else if (IsWaitingOnWorkerSignature)
                            {
                                retval = "Click the end visit button and capture the worker signature.";
                            }
                            else
                            {
                                retval = "Click the upload button to clock out and complete the visit.";
                            }
                        }
                        else
                        {
                            retval = "The visit has started.  Complete the documentation for the visit.";
                        }
                        break;
                }

            }

            return retval;
        }
    }

    public bool HasInfoText { get { return !string.IsNullOrWhiteSpace(InfoText); } }

    #endregion

    #region Change Times

    /// <summary>
    /// Uses CurrentVisit, which can load or create a visit. The start time can be changed once:
    /// when the start is already marked modified, this returns false.
    /// </summary>
    public bool AllowChangeStartTime
    {
        get
        {
            return EnableChange && !CurrentVisit.IsStartTimeModified;
        }
    }

    public bool AllowChangeEndTime
    {
        get
        {
            return EnableChange && !CurrentVisit.IsEndTimeModified;
        }
    }


    /// <summary>
    /// Asks for confirmation before marking the end time as modified. It does nothing when the flag
    /// is already set or no AlertService is available, and nothing here clears the flag again.
    /// Setting the flag is what makes EnableEnd require a modified end time and a reason.
    /// </summary>
    void ToggleModifyEndTime()
    {
        if (!_Visit.IsEndTimeModified)
        {
            if(AlertService != null)
            {
                ShowMessage("To end most visits you should complete the documentation and click the upload button.\r\n\r\nOnly choose this option to modify the end time if you forgot to clockout.  This will require that you obtain a signature from the client.\r\n\r\nDo you want to continue?", "Change End Time", "Yes", "No", (retval) =>
                {
                    if (retval)
                    {
                        _Visit.IsEndTimeModified = true;
                    }
                });          
            }
        }
    }

    /// <summary>
    /// Start-time counterpart of ToggleModifyEndTime. After a Yes answer, EnableEnd demands a
    /// ModifiedStartTime and a nonzero start reason.
    /// </summary>
    void ToggleModifyStartTime()
    {
        if (!_Visit.IsStartTimeModified)
        {
            if(AlertService != null)
            {
                ShowMessage("The system clock in time has been recorded.\r\n\r\nOnly chose this option if you forgot to clock in and need to change the start time.  Modifying the start time will require that you get a client signature.\r\n\r\nDo you want to continue?", "Change Start Time", "Yes", "No", (retval) =>
                {
                    if (retval)
                    {
                        _Visit.IsStartTimeModified = true;
                    }
                });
            }
        }
    }



    #endregion

    /// <summary>
    /// Cancels every pending location request that uses the shared token. The source itself is not
    /// replaced afterwards.
    /// </summary>
    public void Dispose()
    {
        if(_CancellationToken != null)
        {
            _CancellationToken.Cancel();
        }
    }

    /// <summary>
    /// Writes the visit only while it is in progress: Started, Ending or a pending signature.
    /// Visits that are completed, cancelled or still choosing a client or plan are not written.
    /// </summary>
    public void SaveCurrentVisit(bool clearCurrent)
    {
        if (_Visit != null)
        {
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Started:
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                    VisitFactory.Update(Database, _Visit);
                    break;
            }
        }
    }

    /// <summary>
    /// Async loader: the visit and admission reads run on the thread pool. The visit is not
    /// published to VisitService.CurrentVisit here, unlike in ReloadVisit and Initialize.
    /// </summary>
    public async Task Init(Guid transactionID)
    {
        ConfirmTime = null;
        ShowConfirmPopup = false;
        _Visit = await Task.Run(() => VisitFactory.GetVisitForTransactionID(Database, transactionID));
        if (_Visit.TaskCodes?.Count == 0)
        {
            var admission = await Task.Run(() => AdmissionFactory.GetForAdmissionUID(Database, _Visit.AdmissionUID, AuthenticationService.CurrentUser.EnterpriseUID));
            if (admission != null)
            {
                foreach (AdmissionCarePlan cp in admission.CarePlansDB)
                {
                    if (cp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(cp);
                        break;
                    }
                }
            }
        }

        OnPropertyChanged(null);
    }

    /// <summary>
    /// Publishes a toolbar Options item bound to ToggleMoreCommand. The call on the main thread is
    /// started but not awaited.
    /// </summary>
    public void ActivateMenu()
    {
        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(
            () =>
            {
                var message = new ActionMenuActivationMessage();

                message.Commands.Add(new MenuCommand { Command = ToggleMoreCommand, Text = "Options", IsEnabled = true, Order = ToolbarItemOrder.Primary, Priority = 1 });
                WeakReferenceMessenger.Default.Send(message);
            }
        );
    }

    #region Endvisit After Documentation Methods

    /// <summary>
    /// Fixed at false. Because of that, in Started the task list is shown and tasks can be edited,
    /// EnableComplete is decided by the documentation, and EndVisit never takes the
    /// EndVisitCheckLocation branch.
    /// </summary>
    public bool EndVisitBeforeDocumentation
    {
        get { return false; }
    }

    /// <summary>
    /// The Start popup has no question line; every other type asks whether to end the visit.
    /// </summary>
    public string ConfirmationMessage1
    {
        get
        {
            string retval = null;
            switch (ConfirmPopupType)
            {
                case ConfirmType.Start:
                    retval = "";
                    break;
                default:
                    retval = "Do you want to end this visit?";
                    break;
            }

            return retval;
        }
    }

    public string ConfirmationPopupText
    {
        get
        {
            string retval = null;
            switch (ConfirmPopupType)
            {
                case ConfirmType.Start:
                    retval = "Visit Started";
                    break;
                default:
                    retval = "Confirm Visit End";
                    break;
            }
            return retval;
        }
    }

    public string ConfirmPopupOKText
    {
        get { return "Confirm"; }
    }

    public string ConfirmCancelText
    {
        get
        {
            string retval = null;
            switch (ConfirmPopupType)
            {
                case ConfirmType.Start:
                    retval = "Close";
                    break;
                default:
                    retval = "Cancel";
                    break;
            }
            return retval;
        }
    }

    /// <summary>
    /// The end-time fields and the OK button show only for the End popup; a Start popup can just be
    /// closed.
    /// </summary>
    public bool ShowEndVisitFieldsOnConfirmation
    {
        get
        {
            return ConfirmPopupType == ConfirmType.End;
        }
    }

    public bool AllowConfirmOK
    {
        get
        {
            return ConfirmPopupType == ConfirmType.End;
        }
    }

    private bool _ShowMoreMenu = false;
    private bool _LoadedClients = false;
    private ObservableCollection<Client> _Clients = new ObservableCollection<Client>();
    private ObservableCollection<AdmissionCarePlan> _CarePlans = new ObservableCollection<AdmissionCarePlan>();
    private Visit _Visit;
    private Client _CurrentClient;
    private AdmissionCarePlan _AdmissionCarePlan;
    private DateTime? _ConfirmTime = null;
    private bool _ShowConfirmationPopup;
    private MobileSupport _Enterprise;

    /// <summary>
    /// These two choose between showing the editable modified end time and showing the recorded end
    /// time; both are false outside the End popup.
    /// </summary>
    public bool ShowConfirmEndTime
    {
        get
        {
            return ShowEndVisitFieldsOnConfirmation && CurrentVisit.IsEndTimeModified;
        }
    }

    public bool NotShowConfirmEndTime
    {
        get
        {
            return ShowEndVisitFieldsOnConfirmation && !CurrentVisit.IsEndTimeModified;
        }
    }

    /// <summary>
    /// After this, the next CurrentVisit read reloads the visit from _VisitID or creates an empty
    /// Visit.
    /// </summary>
    public void ResetVisit()
    {
        _Visit = null;
        OnPropertyChanged(null);
    }

    /// <summary>
    /// EnableCancel is raised together with the menu, because the menu's cancel entry binds to it.
    /// </summary>
    void ToggleMoreMenu()
    {
        ShowMoreMenu = !_ShowMoreMenu;
        OnPropertyChanged(nameof(EnableCancel));
    }

    public bool ShowMoreMenu
    {
        get { return _ShowMoreMenu; }
        set
        {
            _ShowMoreMenu = value;
            OnPropertyChanged(nameof(ShowMoreMenu));
        }
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
    }
    #endregion
    /// <summary>
    /// Loads the worker's case-assignment clients on the first read only. The loaded flag is set
    /// before the try, so a failed load is logged and not retried, and the empty list stays. After
    /// a good load, distances for all clients are computed in the background by
    /// CalculateGeofence(false).
    /// </summary>
    public ObservableCollection<Client> Clients
    {
        get
        {
            if (!_LoadedClients)
            {
                _LoadedClients = true;
                
                try
                {

                    ObservableCollection<Client> temp = new ObservableCollection<Client>();
                    var clients = ClientFactory.GetCaseAssignments(Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID);
                    foreach (Client client in clients)
                    {
                        temp.Add(client);
                    }

                    _Clients = temp;
                    _ = Task.Run(() => CalculateGeofence(false));
                }
                catch(Exception ex)
                {
                    ExceptionHandler.TrackError(ex);
                }
                OnPropertyChanged(nameof(Clients));


            }
            return _Clients;
        }
        set
        {
            _Clients = value;
        }
    }
    /// <summary>
    /// Read-only in effect: the setter discards whatever the binding writes.
    /// </summary>
    public ObservableCollection<AdmissionCarePlan> CarePlans
    {
        get { return _CarePlans;  }
        set { }
    }
    /// <summary>
    /// Location request for the current visit with its client and range. The range is the client's
    /// override, or else the enterprise setting for the visit's enterprise. It uses the
    /// LocationService property, while the four-argument overload resolves the service from Splat's
    /// Locator.
    /// </summary>
    public Task<GeoCoords> GetLocation()
    {
        int clientID = 0;
        int enterpriseID = 0;
        int maxDistance = 0;
        if(CurrentVisit != null)
        {
            clientID = CurrentVisit.ClientUID;
            enterpriseID = CurrentVisit.EnterpriseUID;
            maxDistance = CurrentClient?.OverrideGPSMaxRangeFeet ?? GetMobileSupport(CurrentVisit.EnterpriseUID).GPSMaxRange;
        }   
        return LocationService.GetGeoCoordinatesAsync(false, clientID, enterpriseID, maxDistance, _CancellationToken.Token);
    }
    public Task<GeoCoords> GetLocation(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance)
    {

        ILocationService service = Locator.Current.GetService<ILocationService>();
        return service.GetGeoCoordinatesAsync(quickCheck, clientUID, enterpriseUID, maxDistance, _CancellationToken.Token);
    }
    public Task<bool> ValidateLocation()
    {
        return LocationService.IsLocationEnabled(_CancellationToken.Token);
    }

    /// <summary>
    /// Getter with side effects. With no visit it loads by _VisitID, publishes the result to
    /// VisitService and sets task codes. With a visit whose Id differs from a non-empty _VisitID it
    /// reloads. When nothing is found it creates an empty Visit, so it never returns null and
    /// callers can dereference it directly. The setter ignores assignments.
    /// </summary>
    public Visit CurrentVisit
    {
        get
        {
            if(_Visit == null)
            {
                if (_VisitID != Guid.Empty)
                {
                    _Visit = VisitFactory.GetVisitForTransactionID(Database, _VisitID);
                    VisitService.CurrentVisit = _Visit;
                    OnPropertyChanged(null);
                }
                if (_Visit != null)
                {
                    SetTaskCodes();
                    OnPropertyChanged(null);
                }
            }
            else
            {
                if (_VisitID != Guid.Empty)
                {
                    if (_Visit.Id != _VisitID)
                    {
                        _Visit = VisitFactory.GetVisitForTransactionID(Database, _VisitID);
                        VisitService.CurrentVisit = _Visit;
                        OnPropertyChanged(null);
                    }
                }
            }
            if(_Visit == null)
            {
                _Visit = new Visit();
                OnPropertyChanged(null);
            }
            return _Visit;
        }
        set
        {

        }
    }

    /// <summary>
    /// Returns false only when there is no visit. While the local CurrentVersion is ahead of the
    /// stored SyncVersion, it re-reads the visit to copy the newer SyncVersion, for at most 10
    /// attempts over the model's lifetime. Except on the first call, it recomputes geofences: for
    /// all clients while one is being chosen, for the visit's client while the visit is open, and
    /// not at all once completed or cancelled.
    /// </summary>
    public bool Refresh(bool firstTime)
    {
        bool retval = false;

        if (_Visit != null)
        {
            if(_Visit.SyncVersion < _Visit.CurrentVersion && _RefreshAttempts < 10)
            {
                Visit vals = VisitFactory.GetVisitForTransactionID(Database, _Visit.Id);
                if(vals != null)
                {
                    if(vals.SyncVersion != _Visit.SyncVersion)
                    {
                        _Visit.SyncVersion = vals.SyncVersion;
                    }
                }
                _RefreshAttempts++;
            }
            retval = true;
            
        }
        if(retval && !firstTime)
        {
            switch(State)
            {
                case Visit.EVVStates.Cancelled:
                case Visit.EVVStates.Completed:
                    break;
                case Visit.EVVStates.SelectClient:
                case Visit.EVVStates.SelectCarePlan:
                    _ = Task.Run(() => CalculateGeofence(false));
                    break;
                default:
                    _ = Task.Run(() => CalculateGeofence(true));
                    break;
            }
        }

            return retval;
    }

    /// <summary>
    /// After a Yes answer the visit is marked Cancelled and its version bumped so the sync sends
    /// it. It is saved, removed as the current visit, and its pending local notifications are
    /// cancelled, and the app returns to the root main page. It returns true before the user
    /// answers.
    /// </summary>
    async Task<bool> CancelVisit()
    {
        ShowMoreMenu = false;
        ShowMessage("Are you sure you want to cancel this visit?", "Cancel Visit", "Yes", "No", (retval) =>
        {
            if(retval)
            {
                _Visit.EVVState = Visit.EVVStates.Cancelled;
                _Visit.CurrentVersion++;
                VisitService.SaveVisit(_Visit);
                VisitService.ClearCurrentVisit();
                RoutingService.NavigateTo("MainPage", root: true);
                LocalNotificationManagerService.CancelPendingNotificationsForVisitId(_VisitID);
            }
        });
        return true;
    }

    /// <summary>
    /// Publishes the visit as current before routing, since the signature page is given only the
    /// visit id.
    /// </summary>
    void OpenSignature()
    {
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            VisitService.CurrentVisit = _Visit;
            if (_Visit.Id != Guid.Empty)
            {
                string page = $"VisitSignaturePage?VisitID={_Visit.Id}";
                RoutingService.NavigateTo(page, true);
            }
        });
    }

    /// <summary>
    /// Only warns and routes to the time-selection page; the visit's times are changed there.
    /// </summary>
    async Task<bool> ChangeVisit()
    {
        ShowMoreMenu = false;
        if (AlertService != null)
        {
            ShowMessage("Modifying the visit will require that you get a client signature.  Do you want to continue?", "Change Visit", "Yes", "No", (retval) =>
            {
                if (retval)
                {
                    RoutingService.NavigateTo("VisitTimeSelectionPage");
                }
            });
        }
        return true;
    }

    /// <summary>
    /// Moves the visit to Ending, rebuilds its task codes from the matching admission care plan,
    /// and saves. A failure is logged, but the busy flag and bindings are still reset afterwards.
    /// </summary>
    void ExecuteEndVisit()
    {
        try
        {
            _Visit.EVVState = Visit.EVVStates.Ending;
            Admission admission = AdmissionFactory.GetForAdmissionUID(Database, _Visit.AdmissionUID, _Visit.EnterpriseUID);
            if (admission != null)
            {
                foreach (AdmissionCarePlan acp in admission.CarePlansDB)
                {
                    if (acp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(acp);
                        break;
                    }
                }
            }
            VisitService.SaveVisit(_Visit);
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
        IsRunning = false;
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Same as ExecuteEndVisit but with an admission the caller already has. This overload leaves
    /// IsRunning unchanged.
    /// </summary>
    void ExecuteEndVisit(Admission admission)
    {
        try
        {
            _Visit.EVVState = Visit.EVVStates.Ending;
            if (admission != null)
            {
                foreach (AdmissionCarePlan acp in admission.CarePlansDB)
                {
                    if (acp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(acp);
                        break;
                    }
                }
            }
            VisitService.SaveVisit(_Visit);
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Entry point of the End button. It does nothing while busy, and rejects a visit whose
    /// duration is negative. It then checks location services and, with EndVisitBeforeDocumentation
    /// false, either asks for the client signature confirmation or goes to CompleteEndVisit. Any
    /// exception is logged, shown, and returns false.
    /// </summary>
    async Task<bool> EndVisit()
    {
        try
        {
            if (!IsRunning)
            {
                if(_Visit.Duration.TotalHours < 0)
                {
                    await AlertService.ShowMessage("The end time cannot be before the start time.", "End Visit");
                }
                else
                {
                    // The busy flag is raised before the location check, so a second tap while the
                    // check is running falls through the IsRunning guard.
                    await Task.Run(() => IsRunning = true);
                    bool locationEnabled = await ValidateLocation();
                    if (!locationEnabled)
                    {
                        IsRunning = false;
                        ShowMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", (retval) =>
                        {
                            if (retval)
                            {
                                MainThread.BeginInvokeOnMainThread(
                                    () => Locator.Current.GetService<ILocationService>().OpenSettings());
                            }
                        });
                    }
                    else
                    {
                        ShowMoreMenu = false;
                        if (EndVisitBeforeDocumentation)
                        {
                            if (AlertService != null)
                            {
                                OnPropertyChanged(null);
                                System.Threading.ThreadPool.QueueUserWorkItem( async o => await EndVisitCheckLocation() );
                            }
                            else
                            {
                                IsRunning = false;
                            }
                        }
                        else
                        {
                            if (IsWaitingOnClientSignature)
                            {
                                System.Threading.ThreadPool.QueueUserWorkItem(async o => await EndVisitConfirmSignature());
                            }
                            else
                            {
                                // CompleteEndVisit clears IsRunning itself after its own location
                                // check, which lets the IsRunning guard in CompleteEndVisit2 pass.
                                await CompleteEndVisit();
                                IsRunning = false;
                                OnPropertyChanged(null);
                            }
                        }
                    }
                }

            }
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
            await AlertService.ShowMessage("There was an error attempting to end the visit. Please Try Again.", "End Visit");
            IsRunning = false;
            OnPropertyChanged(null);
            return false;
        }
    }
    /// <summary>
    /// ConfirmTime is stored in UTC and shown in local time as weekday, month, day and a 12-hour
    /// time. "Pending Clock Out" appears until an end time is confirmed.
    /// </summary>
    public string FormattedConfirmEndTime
    {
        get
        {
            if (ConfirmTime != null)
            {
                var localValue = (DateTime)ConfirmTime;
                localValue = localValue.ToLocalTime();
                return localValue.ToString("ddd MMM dd hh:mm tt");
            }
            else
            {
                return "Pending Clock Out";
            }
        }
    }
    /// <summary>
    /// Saves the documentation first, then opens the End popup stamped with the current UTC time.
    /// The popup's OK runs Confirm and then EndVisitConfirmed, which uses this time as the end
    /// time.
    /// </summary>
    async Task<bool> EndVisitConfirmSignature()
    {
        try
        {
            VisitFactory.Update(Database, _Visit);
            ConfirmPopupType = ConfirmType.End;

            DateTime utc = DateTime.UtcNow;
            ConfirmTime = utc;

            ShowConfirmPopup = true;
            IsRunning = false;

            OnPropertyChanged(null);
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
            await AlertService.ShowMessage("There was an error attempting to end the visit. Please Try Again.", "End Visit");
            IsRunning = false;
            OnPropertyChanged(null);
            return false;
        }
    }

    /// <summary>
    /// Path for ending before documentation. It records the end GPS and then asks for confirmation.
    /// Ending is allowed only when an end address was matched within range, or when the enterprise
    /// allows clocking outside the fence.
    /// </summary>
    async Task<bool> EndVisitCheckLocation()
    {
        if (!await ValidateLocation().ConfigureAwait(false))
        {
            IsRunning = false;
            ShowMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", (retval) =>
            {
                if (retval)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                        Locator.Current.GetService<ILocationService>().OpenSettings());
                }
            });
        }
        else
        {
            await SetGPSOnEndVisit(_Visit);
            if (_Visit.EndAddressID != null || Enterprise.AllowClockInOutsideFence)
            {
                ShowMessage("Are you sure you want to end this visit?", "End Visit", "Yes", "No", (retval) =>
                {
                    if (retval)
                    {
                        ExecuteEndVisit();
                    }
                    else
                    {
                        IsRunning = false;
                    }
                });
            }
            else
            {
                await AlertService.ShowMessage("You must be inside the Geofence to end the visit.", "End Visit");
                IsRunning = false;
            }
        }
        OnPropertyChanged(null);
        return true;
    }

    /// <summary>
    /// Sets the end time only when none is recorded; EndTimeUTC below 1 counts as unset, so a time
    /// set earlier is kept. When SetEndTime throws, it returns false before changing the state.
    /// Otherwise it sets the new state, bumps the version, saves, and marks the linked schedule
    /// item as Completed.
    /// </summary>
    bool SetEndTimeOnVisit(Visit.EVVStates newState, DateTime utc)
    {
        bool retval = true;
        if (_Visit.EndTimeUTC < 1)
        {
            try
            {
                _Visit.SetEndTime(utc);
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex, "EndTime", "Unable to set End Time");
                return false;
            }
        }
        _Visit.EVVState = newState;
        _Visit.CurrentVersion++;
        VisitService.SaveVisit(_Visit);
        if (_Visit.ScheduleItemUID > 0)
        {
            ScheduleItem item = ScheduleItemFactory.GetForScheduleItemID(Database, _Visit.Id);
            if (item != null)
            {
                item.ScheduleStatus = ScheduleItem.ScheduleStatuses.Completed;
                ScheduleItemFactory.Save(Database, item);
            }
        }
        return retval;
    }

    /// <summary>
    /// Checks the duration and location services, then hands over to CompleteEndVisit2. Because of
    /// ConfigureAwait(false), the code after the location check may run off the UI thread. It
    /// returns true unless CompleteEndVisit2 reports a failure; an exception is shown but the
    /// result stays true.
    /// </summary>
    async Task<bool> CompleteEndVisit()
    {
        bool retval = true;
        try
        {

            if(_Visit.Duration.TotalHours < 0)
            {
                await AlertService.ShowMessage("The end time cannot be before the start time.", "End Visit");
            }
            else
            {
                IsRunning = true;
                bool en = await ValidateLocation().ConfigureAwait(false);
                IsRunning = false;

                if (!en)
                {
                    IsRunning = false;
                    ShowMessage("Make sure location services is enabled before starting or ending visits otherwise your location cannot be verified.", "Location Services", "Open Settings", "Cancel", (retval) =>
                    {
                        if (retval)
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                                Locator.Current.GetService<ILocationService>().OpenSettings());
                        }
                    });
                }
                else
                {
                    retval = await CompleteEndVisit2();
                }
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
            await AlertService.ShowMessage("There was an error attempting to end the visit. Please Try Again.", "End Visit");
            IsRunning = false;
            OnPropertyChanged(null);
        }
        return retval;
    }

    /// <summary>
    /// Runs on the thread pool after the popup is confirmed. It records the end GPS and requires an
    /// in-range end address unless the enterprise allows clocking outside the fence. Then it sets
    /// the end time to ConfirmTime and a state of pending client signature, pending worker
    /// signature, or completed, in that order of priority. Pending states open the signature page;
    /// completed visits are uploaded and the app returns home. It always returns false.
    /// </summary>
    async Task<bool> EndVisitConfirmed()
    {
        IsRunning = true;
        OnPropertyChanged(null);
        await SetGPSOnEndVisit(_Visit);
        if (_Visit.EndAddressID != null || Enterprise.AllowClockInOutsideFence)
        {
            // ConfirmTime is already set when the popup came from EndVisitConfirmSignature or
            // CompleteEndVisit2; it is filled here only as a fallback.
            if (ConfirmTime == null)
            {
                ConfirmTime = DateTime.UtcNow;
            }
            bool goNext = false;
            if (IsWaitingOnClientSignature)
            {
                goNext = SetEndTimeOnVisit(Visit.EVVStates.PendingClientSignature, (DateTime)ConfirmTime);
            }
            else if (IsWaitingOnWorkerSignature)
            {
                goNext = SetEndTimeOnVisit(Visit.EVVStates.PendingWorkerSignature, (DateTime)ConfirmTime);
            }
            else
            {
                goNext = SetEndTimeOnVisit(Visit.EVVStates.Completed, (DateTime)ConfirmTime);
            }
            if (goNext)
            {
                if (IsWaitingOnClientSignature || IsWaitingOnWorkerSignature)
                {
                    OpenSignature();
                }
                else
                {
                    await SaveAndUpload(_Visit);
                    VisitService.ClearCurrentVisit();
                    await ShowVisitComleted();
                    LocalNotificationManagerService.CancelPendingNotificationsForVisitId(_VisitID);
                }
            }
            else
            {
                // When SetEndTimeOnVisit fails, the popup is shown again so the user can retry.
                ShowConfirmPopup = true;

            }
        }
        else
        {
            string message = "You must be inside the Geofence to end the visit.";
            await AlertService.ShowError(message, "Complete Visit", "Ok", async () =>
            {
                IsRunning = false;
            });
        }
        IsRunning = false;
        OnPropertyChanged(null);
        return false;
    }

    /// <summary>
    /// When an end time is already recorded, for example after the signatures, it asks for a final
    /// Yes and then completes, uploads and goes home. Otherwise it stamps ConfirmTime with the
    /// current UTC time and opens the End popup, showing exception types when the visit has one.
    /// The busy flag is cleared before the user answers.
    /// </summary>
    async Task<bool> CompleteEndVisit2()
    {
        try
        {
            if (!IsRunning)
            {
                IsRunning = true;
                ShowMoreMenu = false;
                if (AlertService != null)
                {
                    string message = null;
                    if (_Visit.EndTimeUTC > 0)
                    {
                        message = "Are you sure you want to complete this visit now?";
                        ShowMessage(message, "Complete Visit", "Yes", "No", async (retval) =>
                        {
                            if (retval)
                            {
                                _Visit.EVVState = Visit.EVVStates.Completed;
                                await SaveAndUpload(_Visit);
                                VisitService.ClearCurrentVisit();
                                await ShowVisitComleted();
                                LocalNotificationManagerService.CancelPendingNotificationsForVisitId(_VisitID);
                            }
                        });
                    }
                    else
                    {

                        if (_Visit.ExceptionType != Visit.EVVExceptionTypes.None)
                        {
                            ShowExceptionTypes = true;
                        }
                        ConfirmTime = DateTime.UtcNow;
                        ConfirmPopupType = ConfirmType.End;
                        ShowConfirmPopup = true;
                    }
                    IsRunning = false;

                }
                else
                {
                    IsRunning = false;
                }
            }
            OnPropertyChanged(null);
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
            await AlertService.ShowMessage("There was an error attempting to Complete the visit. Please Try Again.", "Complete Visit");
            IsRunning = false;
            OnPropertyChanged(null);
            return false;
        }
    }

    /// <summary>
    /// Runs on the main thread because it shows a message box and resets navigation to the root
    /// main page.
    /// </summary>
    private async Task ShowVisitComleted()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            IsRunning = false;
            AlertService.ShowMessageBox("The visit has been completed", "Visit");
            RoutingService.NavigateTo("MainPage", root: true);
        }
        );
    }

    /// <summary>
    /// The version is bumped before saving, so the sync treats the visit as changed; only the
    /// Visits object type is scheduled for sync. A null visit, a missing service or no signed-in
    /// user is logged instead of thrown.
    /// </summary>
    internal async Task SaveAndUpload(Visit visit)
    {
        if(visit != null)
        {
            visit.CurrentVersion++;
            if (VisitService != null)
            {
                await Task.Run(() => VisitService.SaveVisit(visit));
                CurrentUser user = AuthenticationService.CurrentUser;
                /******* Run Sync Service *********/
                if (user != null)
                {
                    ServerSyncService.ScheduleSync(user.UserUID, user.SyncID, new SyncObjectTypes[] { SyncObjectTypes.Visits }, HttpClient, Database, AnalyticsService);
                }
                else
                {
                    ExceptionHandler.TrackErrorEvent("VisitDetailViewModel.SaveAndUpload", "Message", "VisitService is null");
                }
            }
            else
            {
                ExceptionHandler.TrackErrorEvent("VisitDetailViewModel.SaveAndUpload", "Message", "VisitService is null");
            }
        }
        else
        {
            ExceptionHandler.TrackErrorEvent("VisitDetailViewModell.SaveAndUpload", "Message", "Visit is null");
        }
    }
    /// <summary>
    /// Synchronous overload that waits for LookupAddress through Result. Unlike the async overload,
    /// it leaves EndAddressID unchanged when no address is in range. The precision field doubles as
    /// a status: -4 when no accuracy is reported, -5 when there is no location, -6 when an
    /// exception occurred.
    /// </summary>
    internal void SetGPSOnEndVisit(Visit visit, GeoCoords location)
    {
        try
        {
            if (location != null)
            {
                visit.GPSEndLat = location.Latitude;
                visit.GPSEndLng = location.Longitude;
                visit.GPSEndTime = location.Timestamp.Ticks;
                if (location.Accuracy != null)
                {
                    visit.GPSEndPrecision = (double)location.Accuracy;
                }
                else
                {
                    visit.GPSEndPrecision = -4d;
                }
                ClientAddress closest = LookupAddress(location).Result;
                if (closest != null)
                {
                    visit.EndAddressID = closest.Id;
                }
            }
            else
            {
                Console.WriteLine("Location Is Not Valid");
                visit.GPSEndPrecision = -5d;
            }
        }
        catch (Exception ex)
        {
            visit.GPSEndPrecision = -6d;
            ExceptionHandler.TrackError(ex);
        }
    }

    /// <summary>
    /// Fills the end coordinates, time ticks and precision, and sets EndAddressID to the in-range
    /// address or to null. EndVisitConfirmed and EndVisitCheckLocation test that value. When there
    /// is no location or an exception occurs, only the precision status is written, and any earlier
    /// EndAddressID remains.
    /// </summary>
    internal async Task SetGPSOnEndVisit(Visit visit)
    {
        try
        {
            GeoCoords location = await GetLocation();
            if (location != null)
            {
                visit.GPSEndLat = location.Latitude;
                visit.GPSEndLng = location.Longitude;
                visit.GPSEndTime = location.Timestamp.Ticks;
                if (location.Accuracy != null)
                {
                    visit.GPSEndPrecision = (double)location.Accuracy;
                }
                else
                {
                    visit.GPSEndPrecision = -4d;
                }
                ClientAddress closest = await LookupAddress(location);
                if (closest != null)
                {
                    visit.EndAddressID = closest.Id;
                }
                else
                {
                    visit.EndAddressID = null;
                }

            }
            else
            {
                Console.WriteLine("Location Is Not Valid");
                visit.GPSEndPrecision = -5d;
            }
        }
        catch (Exception ex)
        {
            visit.GPSEndPrecision = -6d;
            ExceptionHandler.TrackError(ex);
        }
    }

    /// <summary>
    /// Reads through CurrentVisit, which can load or create the visit, and needs a positive
    /// AdmissionUID to fetch the admission.
    /// </summary>
    void SetTaskCodes()
    {
        if (CurrentVisit != null)
        {
            if (CurrentVisit.AdmissionUID > 0)
            {
                Admission admission = AdmissionFactory.GetForAdmissionUID(Database, CurrentVisit.AdmissionUID, AuthenticationService.CurrentUser.EnterpriseUID);
                SetTaskCodes(admission);
            }
        }
    }

    /// <summary>
    /// Prefers the visit's admission care plan. When none is set, it falls back to the admission's
    /// default plan with the same CarePlanUID and uses only the first care plan returned for it.
    /// Without a match the task codes are left as they are.
    /// </summary>
    void SetTaskCodes(Admission admission)
    {
        if (admission != null)
        {
            if (_Visit.AdmissionCarePlanUID > 0)
            {
                foreach (AdmissionCarePlan cp in admission.CarePlansDB)
                {
                    if (cp.AdmissionCarePlanUID == _Visit.AdmissionCarePlanUID)
                    {
                        _Visit.InitializeTaskCodes(cp);
                        break;
                    }
                }
            }
            else if (_Visit.CarePlanUID > 0)
            {
                foreach (DefaultClientCarePlan item in admission.DefaultCarePlans)
                {
                    if (_Visit.CarePlanUID == item.CarePlanUID)
                    {
                        var carePlans = CarePlanFactory.GetForCarePlanUID(Database, AuthenticationService.CurrentUser.EnterpriseUID, item.CarePlanUID);
                        foreach (CarePlan carePlan in carePlans)
                        {
                            _Visit.InitializeTaskCodes(carePlan);
                            break;
                        }
                        break;
                    }
                }
            }
        }
    }


    void SetTaskCodes(ICarePlan carePlan)
    {
        _Visit.InitializeTaskCodes(carePlan);
    }

    /// <summary>
    /// Fills the visit from the chosen plan, stamps the start time, sets task codes when the
    /// admission is found, and inserts the visit as Started and current. The start GPS is then
    /// looked up on the thread pool, and IsRunning stays true until that lookup's finally block
    /// clears it. A null plan only clears the busy flag, and the method always returns true.
    /// </summary>
    internal async Task<bool> SelectCarePlan(ICarePlan carePlan)
    {
        bool retval = true;
        IsRunning = true;
        if (carePlan != null)
        {
            _Visit.AdmissionUID = carePlan.AdmissionUID;
            _Visit.SetStartTime();
            _Visit.AdmissionCarePlanUID = carePlan.AdmissionCarePlanUID;
            _Visit.CarePlanUID = carePlan.CarePlanUID;
            _Visit.IsCDS = carePlan.IsCDS;
            _Visit.CarePlan = carePlan.Description;
            Admission admission = await Task.Run(() => AdmissionFactory.GetForAdmissionUID(Database, carePlan.AdmissionUID, AuthenticationService.CurrentUser.EnterpriseUID));
            if (admission != null)
            {
                _Visit.AdmissionType = admission.AdmissionType;
                SetTaskCodes(carePlan);

            }
            _Visit.CurrentVersion++;
            VisitService.CurrentVisit = _Visit;
            _Visit.EVVState = Visit.EVVStates.Started;
            VisitFactory.Insert(Database, _Visit);

            System.Threading.ThreadPool.QueueUserWorkItem( async o => await LookupGPSOnStart(_Visit) );
        }
        else
        {
            IsRunning = false;
        }
        OnPropertyChanged(null);
        return retval;
    }


    /// <summary>
    /// The inner try keeps a GPS failure from stopping the save: the precision status (-4, -5 or
    /// -6, as for the end GPS) is still stored, and a sync of Visits is scheduled. The outer try
    /// catches failures in saving or syncing, and finally always clears the busy flag. It writes to
    /// _Visit, not to the visit argument.
    /// </summary>
    async Task LookupGPSOnStart(Visit visit)
    {
        IsRunning = true;
        try
        {
            try
            {
                GeoCoords location = await GetLocation().ConfigureAwait(false);
                if (location != null)
                {
                    _Visit.GPSStartLat = location.Latitude;
                    _Visit.GPSStartLng = location.Longitude;
                    _Visit.GPSStartTime = location.Timestamp.Ticks;
                    if (location.Accuracy != null)
                    {
                        _Visit.GPSStartPrecision = (double)location.Accuracy;
                    }
                    else
                    {
                        _Visit.GPSStartPrecision = -4d;
                    }
                    ClientAddress closest = await LookupAddress(location);
                    if (closest != null)
                    {
                        _Visit.StartAddressID = closest.Id;
                    }
                    OnPropertyChanged(null);
                }
                else
                {
                    Console.WriteLine("Location Is Not Valid");
                    _Visit.GPSStartPrecision = -5d;
                }
            }
            catch (Exception ex)
            {
                _Visit.GPSStartPrecision = -6d;
                ExceptionHandler.TrackError(ex);
            }

            VisitFactory.Update(Database, _Visit);
            ServerSyncService.ScheduleSync(AuthenticationService.CurrentUser.UserUID, AuthenticationService.CurrentUser.SyncID, new SyncObjectTypes[] { SyncObjectTypes.Visits }, HttpClient, Database, AnalyticsService);
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Routes to the client's page by its SyncID. Nothing happens when the visit has no client or
    /// the client is not on the device.
    /// </summary>
    void OpenClient()
    {
        ShowMoreMenu = false;
        if (_Visit?.ClientUID > 0)
        {
            var client = ClientFactory.GetClient(Database, _Visit.ClientUID, AuthenticationService.CurrentUser.EnterpriseUID);
            if (client != null)
            {
                string page = $"ClientDetailPage?id={client.SyncID}";
                RoutingService.NavigateTo(page);
            }
        }
    }

    /// <summary>
    /// Reads _Visit without a null check, so callers need a loaded visit; Refresh calls it only
    /// when _Visit is set.
    /// </summary>
    public Visit.EVVStates State
    {
        get
        {
            return _Visit.EVVState;
        }
        set
        {
        }
    }
    public bool ShowClientList
    {
        get
        {
            if (_Visit == null) return false;
            return _Visit.EVVState == Visit.EVVStates.SelectClient;
        }
        set
        {
        }
    }

    public bool ShowCarePlans
    {
        get
        {
            if (_Visit == null) return false;
            return _Visit.EVVState == Visit.EVVStates.SelectCarePlan;
        }
        set
        {
        }
    }

    /// <summary>
    /// Hidden while a popup is shown and while a client or care plan is still being chosen;
    /// cancelled visits are not listed either.
    /// </summary>
    public bool ShowVisitDetail
    {
        get
        {
            if (_Visit == null) return false;
            if (ShowConfirmPopup) return false;

            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.NoEVV:
                case Visit.EVVStates.Started:
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingWorkerSignature:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.Completed:
                    retval = true;
                    break;
            }
            return retval;
        }
        set
        {

        }
    }

    public bool IsIdle { get { return !IsRunning; } }

    public bool HideTaskList
    {
        get
        {
            if(_Visit == null) return false;
            bool retval = false;
            switch(_Visit.EVVState)
            {
                case Visit.EVVStates.Started:
                    retval = true;
                    break;
            }
            return retval;
        }
    }



    /// <summary>
    /// With EndVisitBeforeDocumentation false, the list is shown from Started through Completed.
    /// </summary>
    public bool ShowTaskList
    {
        get
        {
            if (_Visit == null) return false;
            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Started:
                    if (!EndVisitBeforeDocumentation)
                    {
                       retval = true;
                    }
                    break;
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                case Visit.EVVStates.Completed:
                    retval = true;
                    break;
            }
            return retval;
        }
    }

    public bool IsWaitingOnClientSignature
    {
        get
        {
            return _Visit?.IsWaitingOnClientSignature ?? false;
        }
    }

    public bool IsWaitingOnWorkerSignature
    {
        get
        {
            return _Visit?.IsWaitingOnWorkerSignature ?? false;
        }
    }

    public bool EnableSignatureAndIsPending
    {
        get
        {
            return EnableSignature && (IsWaitingOnClientSignature || IsWaitingOnWorkerSignature);
        }
    }

    /// <summary>
    /// The signature action is available in the pending signature states, and in Ending only when
    /// the start or end time was modified. Even then at least one task must have a status other
    /// than No. A pending visit whose tasks are all No returns false.
    /// </summary>
    public bool EnableSignature
    {
        get
        {
            if (_Visit == null) return false;
            bool retval = true;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Ending:
                    if (_Visit.IsStartTimeModified || _Visit.IsEndTimeModified)
                    {
                        //Show until completion always;
                    }
                    else
                    {
                        retval = false;
                    }
                    break;
                case Visit.EVVStates.Started:
                    retval = false;
                    break;
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                    break;
                default:
                    retval = false;
                    break;
            }

            if(retval)
            {
                retval = false;
                foreach (var item in _Visit.TaskCodes)
                {
                    if(item.Status != VisitTask.Statuses.No)
                    {
                        retval = true;
                        break;
                    }
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// A visit counts as having task codes when Visit.IsValid passes, so this reflects the visit's
    /// own validation rather than a simple count.
    /// </summary>
    public bool HasTaskCodes()
    {
        return _Visit.IsValid();
    }

    /// <summary>
    /// The completion action needs an Ending, pending signature or Started visit with no popup
    /// shown. It is then turned off while a client or worker signature is still awaited, when
    /// IsValid fails, or when the end time lies in the future.
    /// </summary>
    public bool EnableComplete
    {
        get
        {
            if (_Visit == null) return false;
            if(ShowConfirmPopup) return false;
            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                    {
                        retval = true;
                        break;
                    }
                case Visit.EVVStates.Started:
                    {
                        if(!EndVisitBeforeDocumentation)
                        {
                            retval = true;
                        }
                        break;
                    }
            }

            if(retval)
            {
                if(_Visit.IsWaitingOnClientSignature)
                {
                    retval = false;
                } else if(_Visit.IsWaitingOnWorkerSignature)
                {
                    retval = false;
                }
            }

            if(retval)
            {
                retval = HasTaskCodes();
            }

            if(retval)
            {
                retval = !_Visit.HasFutureEndTime;
            }

            if(retval && _Visit.IsWaitingOnClientSignature)
            {
                retval = false;
            }

            return retval;
        }
    }

    public bool IsReadOnly { get { return !AllowTaskSelection; } }

    /// <summary>
    /// With EndVisitBeforeDocumentation false, tasks can be edited only while the visit is Started;
    /// IsReadOnly is its inverse.
    /// </summary>
    public bool AllowTaskSelection
    {
        get {
            bool retval = false;
            if(_Visit != null)
            {
                switch(_Visit.EVVState)
                {
                    case Visit.EVVStates.Started:
                        if (EndVisitBeforeDocumentation)
                        {
                            //no
                        }
                        else
                        {
                            retval = true;
                        }
                        break;
                    case Visit.EVVStates.Ending:
                        if (EndVisitBeforeDocumentation)
                        {
                            retval = true;
                        }
                        break;
                }
            }
            return retval;
        }
    }

    /// <summary>
    /// Edits need the enterprise's AllowVisitEdits, and among the listed states only Started
    /// permits them. States outside the list fall to the default, which keeps edits on unless the
    /// duration exceeds MaxDuration; for example, 25.5 hours is above 24, so false.
    /// </summary>
    public bool EnableChange
    {
        get 
        {
            bool retval = true;
            if (_Visit == null)
            {
                retval = false;
            }
            else
            {
                if (_Enterprise.AllowVisitEdits)
                {
                    switch (_Visit.EVVState)
                    {
                        case Visit.EVVStates.NoEVV:
                        case Visit.EVVStates.Cancelled:
                        case Visit.EVVStates.SelectClient:
                        case Visit.EVVStates.SelectCarePlan:
                        case Visit.EVVStates.PendingClientSignature:
                        case Visit.EVVStates.PendingWorkerSignature:
                        case Visit.EVVStates.Completed:
                            retval = false;
                            break;
                        case Visit.EVVStates.Started:
                            retval = true;
                            break;
                        case Visit.EVVStates.Ending:
                            retval = false;
                            break;
                        default:
                            if (MaxDuration < Convert.ToDecimal(_Visit.Duration.TotalHours))
                            {
                                retval = false;
                            }
                            break;
                    }
                }
                else
                {
                    retval = false;
                }
            }
            return retval; 
        }
    }

    public decimal MaxDuration { get { return 24.0m; } }

    /// <summary>
    /// Visible only from Ending until a signature is captured; Started and Completed hide it.
    /// </summary>
    public bool IsCompleteVisible
    {
        get
        {
            if(_Visit == null) return false;
            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                    {
                        retval = true;
                        break;
                    }
            }
            return retval;
        }
    }

    /// <summary>
    /// In Started, with EndVisitBeforeDocumentation false, End is available only when the
    /// documentation is valid, the end time is not in the future, and a client or worker signature
    /// is pending. A modified start or end time also needs its time and a nonzero reason; for
    /// example, a modified start with reason 0 disables End.
    /// </summary>
    public bool EnableEnd
    {
        get
        {
            if (_Visit == null) return false;
            if (ShowConfirmPopup) return false;
            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Started:
                    {
                        if (EndVisitBeforeDocumentation)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = HasTaskCodes();
                            if (retval)
                            {
                                retval = !_Visit.HasFutureEndTime;
                            }
                            if (!IsWaitingOnClientSignature && !IsWaitingOnWorkerSignature)
                            {
                                retval = false;
                            }
                        }
                        if (retval)
                        {
                            if (_Visit.IsStartTimeModified)
                            {
                                if (_Visit.ModifiedStartTime == null || _Visit.ModificationStartReason == 0)
                                {
                                    retval = false;
                                }
                            }
                            if (_Visit.IsEndTimeModified)
                            {
                                if (_Visit.ModifiedEndTime == null || _Visit.ModificationEndReason == 0)
                                {
                                    retval = false;
                                }
                            }
                        }
                        break;
                    }
            }
            return retval;
        }
    }

    public List<VisitTask> TaskCodes
    {
        get
        {
            return _Visit.TaskCodes;
        }
    }

    /// <summary>
    /// Called by the task editors. It saves every change except during Initialize, logs save
    /// failures, and always refreshes the bindings.
    /// </summary>
    public void TaskCodesChanged()
    {
        try
        {
            if (!_Initializing)
            {
                VisitFactory.Update(Database, _Visit);
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
        OnPropertyChanged(null);
    }

    public void ContentChanged()
    {
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Open visits can be cancelled until their start is older than local midnight two days back.
    /// For example, a visit started three days ago is blocked, while one started yesterday is
    /// allowed. A visit with no VisitStart is always allowed.
    /// </summary>
    public bool EnableCancel
    {
        get
        {
            if(_Visit == null) return false;
            bool retval = false;
            switch (_Visit.EVVState)
            {
                case Visit.EVVStates.Started:
                case Visit.EVVStates.Ending:
                case Visit.EVVStates.PendingClientSignature:
                case Visit.EVVStates.PendingWorkerSignature:
                    retval = true;
                    if (_Visit.VisitStart != null)
                    {
                        if(_Visit.VisitStart < DateTime.Today.AddDays(-2))
                        {
                            retval = false;
                        }
                    }

                    break;
                default:
                    retval = false;
                    break;
            }
            return retval;
        }
    }
    /// <summary>
    /// Exposes the lazily loaded plan through the interface's ICarePlan type.
    /// </summary>
    ICarePlan IVisitDetailViewModel.AdmissionCarePlan
    {
        get { return AdmissionCarePlan; }
    }

    /// <summary>
    /// Adopts the given visit before starting it, so SelectCarePlan fills and inserts this
    /// instance.
    /// </summary>
    public async Task<bool> StartNewVisit(Visit visit, ICarePlan carePlan)
    {
        _Visit = visit;
        bool retval = await SelectCarePlan(carePlan);
        OnPropertyChanged(null);
        return retval;
    }

    public bool IsISP { get { return _Visit?.CarePlanType == CarePlanTypes.ISP; } }

    /// <summary>
    /// Picker for the modified start date. A new date keeps the hour and minute of the existing
    /// modified start; seconds are dropped. With no modified start yet, the result is midnight of
    /// the chosen date. A null value changes nothing.
    /// </summary>
    public DateTime? ModifiedStartDateOnly
    {
        get
        {
            if(CurrentVisit.ModifiedStartTime == null)
            {
                return null;
            }
            return CurrentVisit.ModifiedStartTime.Value.Date;
        }
        set
        {
            if (value != null)
            {
                DateTime local = value.Value.Date;
                if (CurrentVisit.ModifiedStartTime != null)
                {
                    local = local.AddHours(CurrentVisit.ModifiedStartTime.Value.Hour);
                    local = local.AddMinutes(CurrentVisit.ModifiedStartTime.Value.Minute);
                }
                CurrentVisit.ModifiedStartTime = local;
            }
            OnPropertyChanged(null);
        }
    }

    /// <summary>
    /// Picker for the modified start time. The hour and minute are applied to the modified start's
    /// date, or to VisitStart's date when there is none yet; in that case VisitStart must have a
    /// value. Picking 14:30 gives that date plus 14 hours and 30 minutes.
    /// </summary>
    public DateTime? ModifiedStartTimeOnly
    {
        get
        {
            return CurrentVisit.ModifiedStartTime;
        }
        set
        {
            if (value != null)
            {
                DateTime local = CurrentVisit.ModifiedStartTime == null ? CurrentVisit.VisitStart.Value.Date : CurrentVisit.ModifiedStartTime.Value.Date;
                local = local.AddHours(value.Value.Hour);
                local = local.AddMinutes(value.Value.Minute);
                CurrentVisit.ModifiedStartTime = local;
            }
            OnPropertyChanged(null);
        }
    }

    /// <summary>
    /// End-date counterpart of ModifiedStartDateOnly: a new date keeps the existing end's hour and
    /// minute, or starts at midnight when no modified end exists yet.
    /// </summary>
    public DateTime? ModifiedEndDateOnly
    {
        get
        {
            if (CurrentVisit.ModifiedEndTime == null)
            {
                return null;
            }
            return CurrentVisit.ModifiedEndTime.Value.Date;
        }
        set
        {
            if (value != null)
            {
                DateTime local = value.Value.Date;
                if (CurrentVisit.ModifiedEndTime != null)
                {
                    local = local.AddHours(CurrentVisit.ModifiedEndTime.Value.Hour);
                    local = local.AddMinutes(CurrentVisit.ModifiedEndTime.Value.Minute);
                }
                CurrentVisit.ModifiedEndTime = local;
            }
            OnPropertyChanged(null);
        }
    }

    /// <summary>
    /// End-time counterpart: the time goes onto the modified end's date, or onto VisitEnd's date
    /// when none is set, so VisitEnd needs a value in that case.
    /// </summary>
    public DateTime? ModifiedEndTimeOnly
    {
        get
        {
            return CurrentVisit.ModifiedEndTime;
        }
        set
        {
            if (value != null)
            {
                DateTime local = CurrentVisit.ModifiedEndTime == null ? CurrentVisit.VisitEnd.Value.Date : CurrentVisit.ModifiedEndTime.Value.Date;
                local = local.AddHours(value.Value.Hour);
                local = local.AddMinutes(value.Value.Minute);
                CurrentVisit.ModifiedEndTime = local;
            }
            OnPropertyChanged(null);
        }
    }


    /// <summary>
    /// The start that end-time limits use: the modified start when set, else the recorded start,
    /// else now.
    /// </summary>
    public DateTime EffectiveVisitStart { get { return CurrentVisit?.ModifiedStartTime ?? CurrentVisit?.VisitStart ?? DateTime.Now; } }

    /// <summary>
    /// The lower limit for the modified start comes from the visit start (or now) and from now
    /// minus the enterprise's allowed number of days, combined by TakeLower.
    /// </summary>
    public DateTime MinimumModifiedStartDate
    {
        get
        {
            return (CurrentVisit?.VisitStart ?? DateTime.Now).TakeLower(DateTime.Now.AddDays(-Enterprise.GetDaysClockCanBeModifiedOrDefault()));            
        }
    }
    public DateTime MaximumModifiedStartDate
    {
        get
        {
            return DateTime.Now;            
        }
    }

    /// <summary>
    /// Keeps a modified end from being earlier than the effective start.
    /// </summary>
    public DateTime MinimumModifiedEndDate
    {
        get
        {
            return EffectiveVisitStart;
        }
    }
    public DateTime MaximumModifiedEndDate
    {
        get
        {
            return DateTime.Now.AddDays(0);
        }
    }
    /// <summary>
    /// Start makes the popup read-only with a Close button; End adds the end-time fields and
    /// enables Confirm.
    /// </summary>
    public enum ConfirmType
    {
        Start,
        End
    }
}
