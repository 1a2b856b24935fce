/*
 * Loads one client and its admissions into bindable collections. Shell passes the client id
 * through the "id" query parameter into ClientSyncID, and Initialize then calls Init. Init reads
 * the client, its admissions, each admission's authorizations, utilization and active care plans,
 * and the client's addresses and phones from Database. It also groups authorizations by service
 * into AuthorizationSummaryService entries, and ends by announcing every property as changed so
 * bindings pick up the new data.
 */
using System.Collections.ObjectModel;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.ViewModels.Clients
{
    [QueryProperty(nameof(ClientSyncID), "id")]
    public class ClientViewModel : BaseViewModel<Guid>
    {
        /// <summary>
        /// Null until a non-blank id arrives; Initialize does nothing while it is null.
        /// </summary>
        private Guid? _ClientSyncID = null;
        public string ClientSyncID
        {
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // The value is URL-unescaped before parsing, and text that is not a Guid makes
                    // the constructor throw FormatException. A blank value keeps any earlier id.
                    _ClientSyncID = new Guid(Uri.UnescapeDataString(value));
                }
            }
        }

        Client _Client = new Client();
        ObservableCollection<Admission> _Admissions = new ObservableCollection<Admission>();
        ObservableCollection<AuthorizationSummary> _Authorizations = new ObservableCollection<AuthorizationSummary>();
        ObservableCollection<ClientAddress> _Addresses = new ObservableCollection<ClientAddress>();
        ObservableCollection<ClientPhone> _Phones = new ObservableCollection<ClientPhone>();
        ObservableCollection<AdmissionCarePlan> _CarePlans = new ObservableCollection<AdmissionCarePlan>();
        ObservableCollection<AuthorizationSummaryService> _Services = new ObservableCollection<AuthorizationSummaryService>();
        ObservableCollection<AuthorizationUtilization> _AuthorizationUtilization = new ObservableCollection<AuthorizationUtilization>();

        public ClientViewModel()
        {
        }
        public void Initialize()
        {
            if (_ClientSyncID.HasValue)
            {
                Init(_ClientSyncID.Value);
            }
        }
        public void Init(Guid clientSyncID)
        {
            // _Services, _Admissions and _Authorizations are cleared and refilled in place, while
            // the other collections are built fresh and swapped in further down.
            _Client = ClientFactory.GetClient(Database, clientSyncID);
            _Services.Clear();
            _Admissions.Clear();
            _Authorizations.Clear();

            // Reset for each authorization and set when an existing service group takes it.
            bool found = false;
            List<AuthorizationSummaryService> serviceSummaries = new List<AuthorizationSummaryService>();
            ObservableCollection<ClientAddress> addresses = new ObservableCollection<ClientAddress>();
            ObservableCollection<AdmissionCarePlan> carePlans = new ObservableCollection<AdmissionCarePlan>();
            ObservableCollection<AuthorizationUtilization> authUtilization = new ObservableCollection<AuthorizationUtilization>();

            foreach (Admission iterAdmission in AdmissionFactory.GetForClientSyncID(Database, clientSyncID, true))
            {
                _Admissions.Add(iterAdmission);
                // Sorted by ServiceAbbreviation within each admission only; records from later
                // admissions follow those of earlier ones.
                foreach (AuthorizationUtilization authUtilRecord in AuthorizationUtilizationFactory.GetForAdmissionUID(Database, iterAdmission.AdmissionUID, iterAdmission.EnterpriseUID, DateTime.Today)
                                                                                                                       .OrderBy(x => x.ServiceAbbreviation))
                {
                    authUtilization.Add(authUtilRecord);
                }
                
                foreach (AuthorizationSummary iterSummary in iterAdmission.AuthorizationsDB)
                {
                    _Authorizations.Add(iterSummary);
                    found = false;
                    // A new group is created only when no match exists, so there is at most one
                    // group per ServiceUID: summaries with ServiceUID A, B, A give group A with
                    // two entries and group B with one.
                    foreach (AuthorizationSummaryService iterServiceSummary in serviceSummaries)
                    {
                        if (iterServiceSummary.ServiceUID == iterSummary.ServiceUID)
                        {
                            iterServiceSummary.Summaries.Add(iterSummary);
                            found = true;
                        }
                    }
                    
                    if (!found)
                    {
                        // The group's Description comes from the ServiceID of the first summary
                        // seen for that service.
                        AuthorizationSummaryService serviceSummary = new AuthorizationSummaryService()
                        {
                            ServiceUID = iterSummary.ServiceUID,
                            Description = iterSummary.ServiceID
                        };

                        serviceSummary.Summaries.Add(iterSummary);
                        serviceSummaries.Add(serviceSummary);
                    }
                }

                foreach (AdmissionCarePlan iterCarePlan in AdmissionCarePlanFactory.GetForAdmission(Database, iterAdmission.Id))
                {
                    if (iterCarePlan.IsActiveNow)
                        carePlans.Add(iterCarePlan);
                }
            }

            _AuthorizationUtilization = authUtilization;
            _CarePlans = carePlans;
            foreach (AuthorizationSummaryService iterServiceSummaryFinal in serviceSummaries)
            {
                // SetSummary runs only after all admissions are processed, so each group sees
                // every summary for its service.
                iterServiceSummaryFinal.SetSummary();
                _Services.Add(iterServiceSummaryFinal);
            }

            // Queried with the current user's EnterpriseUID and today's date, so
            // AuthenticationService.CurrentUser must be set before Init runs.
            foreach(ClientAddress iterAddress in ClientAddressFactory.GetForClient(Database, _Client.ClientUID, AuthenticationService.CurrentUser.EnterpriseUID, DateTime.Today))
            {
                addresses.Add(iterAddress);
            }
            _Addresses = addresses;

            ObservableCollection<ClientPhone> phones = new ObservableCollection<ClientPhone>();
            foreach (ClientPhone iterPhone in ClientPhoneFactory.GetForClient(Database, _Client.ClientUID, AuthenticationService.CurrentUser.EnterpriseUID, DateTime.Today))
            {
                phones.Add(iterPhone);
            }
            _Phones = phones;

            //Refresh all the Observable Collection data. 
            OnPropertyChanged(null);
        }

        

        /// <summary>
        /// Read-only views of the backing fields. Several fields are replaced rather than refilled,
        /// so bindings see the new collections only through the null-name change notification Init
        /// raises.
        /// </summary>
        public Client Client => _Client;
        public ObservableCollection<AuthorizationSummary> Authorizations => _Authorizations;
        public ObservableCollection<AuthorizationSummaryService> Services => _Services;
        public ObservableCollection<ClientAddress> Addresses => _Addresses;
        public ObservableCollection<ClientPhone> Phones => _Phones;
        public ObservableCollection<AdmissionCarePlan> CarePlans => _CarePlans;
        public ObservableCollection<AuthorizationUtilization> AuthorizationUtilization => _AuthorizationUtilization;
    }
}
