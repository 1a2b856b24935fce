/*
 * The server's answer to a sync: a status, the biometric setting, and one array per kind of record
 * for the device to store. These cover clients with their addresses and phones, admissions and
 * care plans with their tasks and scoring methods, utilizations, visits and their details, the
 * schedule, employments and work weeks.
 */
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// What the server answers to SyncData (and to a client's details).
    /// </summary>
    public class ServerSyncResponse
    {
        public SyncStatus Status { get; set; }
        public bool EnableBiometricAuth { get; set; }
        public Client[] Clients { get; set; }
        public Admission[] Admissions { get; set; }
        public ClientAddress[] ClientAddresses { get; set; }
        public ClientPhone[] ClientPhones { get; set; }
        public CaseAssignment[] CaseAssignments { get; set; }
        public CarePlanTaskUtilization[] CarePlanUtilization { get; set; }
        public AuthorizationUtilization[] AuthorizationUtilization { get; set; }
        public DefaultClientCarePlan[] DefaultCarePlans { get; set; }
        public CarePlan[] CarePlans { get; set; }
        public CarePlanTask[] CarePlanTasks { get; set; }
        public Visit[] Visits { get; set; }
        public VisitDetail[] VisitDetails { get; set; }
        public ScheduleItem[] Schedule { get; set; }
        /// <summary>
        /// The property is named like its element type, so inside this class the plain name
        /// Employment means this property wherever a property fits.
        /// </summary>
        public Employment[] Employment { get; set; }
        public WorkerPayrollWorkWeek[] WorkWeekConfiguration { get; set; }
        public CarePlanInterventionScoringMethod[] CarePlanInterventionScoringMethods { get; set; }
        public AdmissionCarePlan[] AdmissionCarePlans { get; set; }
    }
}
