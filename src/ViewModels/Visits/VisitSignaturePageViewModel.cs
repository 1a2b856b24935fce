/*
 * Drives the signature page for a visit, taking the client's signature first and then the
 * worker's, each only if required. Navigation sets VisitID, which loads the visit and calls Init.
 * InitSignatureEditModel then picks the next SignatureEdit, a small strategy that reads and writes
 * one signer's field and supplies the signer's name. SetSignature stores captured image bytes
 * through that strategy and saves the visit. SaveComplete shows the success alert, advances to the
 * next signer, and returns to the visit detail page when no signer is left.
 */
using System;
using System.IO;
using System.Windows.Input;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Visits;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;

namespace IxnoTo.EltaNix.ViewModels.Visits
{

    [QueryProperty("VisitID", "VisitID")]
    public class VisitSignaturePageViewModel : BaseViewModel<Visit>
    {
        /// <summary>
        /// Null when no signature remains. Its concrete type decides which signer the page shows
        /// and which field is written.
        /// </summary>
        private SignatureEdit _EditModel;

        private Visit _Visit = new Visit();

        private Guid _VisitID = Guid.Empty;
        public bool Editing { get; set; }

        public bool NotEditing => !Editing;

        public string VisitID
        {
            set
            {
                // new Guid throws if the query value is not a GUID.
                _VisitID = new Guid(value);
                Init(VisitFactory.GetVisitForTransactionID(Database, _VisitID));
            }
            get => _Visit.ToString();
        }

        public bool HasVisit => _Visit != null && _Visit.Id != Guid.Empty;

        public string EntityType
        {
            get
            {
                switch (_EditModel)
                {
                    case ClientSignatureEdit _: return "Client";
                    case WorkerSignatureEdit _: return "Worker";
                    default:                    return "";
                }
            }
        }

        public string SignatureName => _EditModel?.Name;

        public string PageTitle => EntityType + " Signature (" + SignatureName + ")";

        private bool _IsValid;

        public bool IsValid
        {
            // Stays false until a visit with a non-empty Id is loaded, whatever value was set.
            get => _IsValid && HasVisit;
            set
            {
                if (_IsValid != value)
                {
                    _IsValid = value;
                    OnPropertyChanged();
                }
            }
        }

        public Visit Visit => _Visit;

        public ImageSource SignatureImageSource { get; set; }

        /// <summary>
        /// Skipping is offered only on the client step, when a client signature already exists and
        /// a worker signature must still follow.
        /// </summary>
        public bool CanSkip
        {
            get
            {
                return NotEditing
                       && _EditModel is ClientSignatureEdit
                       && (_EditModel?.HasSignatureImage ?? false)
                       && (_Visit?.IsWorkerSignatureRequired ?? false);
            }
        }

        public void SetSignature(byte[] bytes)
        {
            try
            {
                if (_Visit == null)
                {
                    // Falls back to the visit held by VisitService when none was loaded through
                    // navigation.
                    _Visit = VisitService.CurrentVisit;
                }
                if (_Visit != null && _EditModel != null)
                {
                    _EditModel.SetSignatureOnVisit(bytes);

                    VisitFactory.UpdateSignature(Database, _Visit);

                    VisitService.CurrentVisit = _Visit;
                }
                else
                {
                    ExceptionHandler.TrackErrorEvent("VisitSignatureViewModel.SetClientSignature", "Visit", "NULL");
                    Console.WriteLine("Visit Is Null On Signature");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }
        }

        public void Init(Visit parameter)
        {
            _Visit = parameter;
            if (_Visit == null)
            {
                ExceptionHandler.TrackErrorEvent("VisitSignatureViewModel.Init", "Visit", "NULL");
            }

            InitSignatureEditModel();
        }

        /// <summary>
        /// Advances one step. From no model it goes to the client step if required. From the client
        /// step, or from no model when the client is not required, it goes to the worker step if
        /// required. Otherwise it goes to null. With both required, successive calls give Client,
        /// Worker, then null. Editing starts true only when that signer's signature is missing.
        /// </summary>
        private void InitSignatureEditModel()
        {
            Editing = false;
            if (_EditModel == null && (_Visit?.IsClientSignatureRequired ?? false))
            {
                _EditModel = new ClientSignatureEdit(_Visit);
                Editing = _Visit?.HasClientSignature != true;
            }
            else if (_EditModel == null || _EditModel is ClientSignatureEdit)
            {
                if (_Visit?.IsWorkerSignatureRequired ?? false)
                {
                    _EditModel = new WorkerSignatureEdit(_Visit);
                    Editing = _Visit?.HasWorkerSignature != true;
                }
                else
                {
                    _EditModel = null;
                }
            }
            else
            {
                _EditModel = null;
            }

            // An existing image is shown only when the current signer already has bytes; otherwise
            // it is cleared so the previous signer's image is not shown.
            SignatureImageSource = (_EditModel?.HasSignatureImage ?? false)
                ? ImageSource.FromStream(() => new MemoryStream(_EditModel.SignatureImage))
                : null;

            OnPropertyChanged();
        }

        private void NextSignature()
        {
            InitSignatureEditModel();
        }

        /// <summary>
        /// Returns true when no signer remains and the page has navigated away, and false when
        /// another signature is still needed.
        /// </summary>
        internal bool SaveComplete()
        {
            // The alert names the signer just saved, so it must run before the model advances.
            _EditModel?.ShowSaveSuccessAlert(this);
            
            NextSignature();
            if (_EditModel == null)
            {
                CloseView();
                return true;
            }

            OnPropertyChanged();
            return false;
        }

        internal void CloseView()
        {
            _EditModel = null;
            // Requires a loaded visit, since its Id forms the detail page query.
            RoutingService.NavigateTo($"{IxnoTo.EltaNix.Common.Constants.PageItems.VisitDetailPage}?VisitID={_Visit.Id}", true);
        }

        /// <summary>
        /// Each read of the property creates a new Command instance.
        /// </summary>
        public ICommand ToggleEditingCommand => new Command(() =>
        {
            Editing = !Editing;
            OnPropertyChanged();
        });

        public ICommand NextSignatureCommand => new Command(NextSignature);
    }

    /// <summary>
    /// One strategy per signer, so the page handles client and worker signatures the same way. Each
    /// holds the visit it was created for.
    /// </summary>
    internal abstract class SignatureEdit
    {
        public abstract string Name { get; }
        public abstract byte[] SignatureImage { get; }

        /// <summary>
        /// A null or zero-length array counts as no signature.
        /// </summary>
        public bool HasSignatureImage => SignatureImage?.Length > 0;

        protected Visit _Visit;

        public abstract void SetSignatureOnVisit(byte[] bytes);

        public abstract void ShowSaveSuccessAlert(BaseViewModel vm);

        protected SignatureEdit(Visit visit)
        {
            _Visit = visit;
        }

        protected void InternalShowSaveSuccessAlert(BaseViewModel vm, string message)
        {
            vm.ShowAlertMessage(message, "Success", 3);
        }
    }

    internal class ClientSignatureEdit : SignatureEdit
    {
        public ClientSignatureEdit (Visit visit) : base(visit)
        {

        }

        public override string Name => _Visit.ClientName;
        public override byte[] SignatureImage => _Visit?.ClientSignature;

        public override void SetSignatureOnVisit(byte[] bytes)
        {
            _Visit.ClientSignature = bytes;
        }

        public override void ShowSaveSuccessAlert(BaseViewModel vm)
        {
            InternalShowSaveSuccessAlert(vm, "Client signature saved");
        }
    }

    internal class WorkerSignatureEdit : SignatureEdit
    {
        public WorkerSignatureEdit(Visit visit) : base(visit)
        {

        }

        public override string Name => _Visit.WorkerName;
        public override byte[] SignatureImage => _Visit?.WorkerSignature;

        public override void SetSignatureOnVisit(byte[] bytes)
        {
            _Visit.WorkerSignature = bytes;
        }

        public override void ShowSaveSuccessAlert(BaseViewModel vm)
        {
            InternalShowSaveSuccessAlert(vm, "Worker signature saved");
        }
    }
}
