using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Workers
{
    /// <summary>
    /// Represents the payroll workweek settings for a specific worker-client relationship
    /// </summary>
    public class WorkerPayrollWorkWeek
    {
        /// <summary>
        /// The id of this universally unique identifier
        /// </summary>
        [JsonIgnore]
        [PrimaryKey]
        public System.Guid Id { get; set; }

        /// <summary>
        /// The UID of the worker this payroll record belongs to
        /// </summary>
        [Indexed]
        public int WorkerUID { get; set; }

        /// <summary>
        /// The UID for the Employer record associated with this payroll record
        /// </summary>
        public int EmployerUID { get; set; }

        /// <summary>
        /// The UID for the Client record associated with this payroll record
        /// </summary>
        public int ClientUID { get; set; }

        /// <summary>
        /// Is this payroll record part of a Client Directed Service program
        /// </summary>
        public bool IsCDS { get; set; }

        /// <summary>
        /// The UID of the Pay Group
        /// </summary>
        public int PayGroupUID { get; set; }

        /// <summary>
        /// The day the workweek starts on for this client and worker relationship
        /// </summary>
        public short WorkWeekStartDay { get; set; }

        /// <summary>
        /// The time that the workweek starts on the first day for this client and worker relationship
        /// </summary>
        public int WorkWeekStartTime { get; set; }
        
        /// <summary>
        /// The type of worker record that this worker is assigned to for this client
        /// </summary>
        public int WorkerType { get; set; }
        
        /// <summary>
        /// The max hours per week that this worker can work under this payroll
        /// </summary>
        public decimal MaximumHoursPerWeek { get; set; }
        
        /// <summary>
        /// The max hours per day that this worker can work under this payroll
        /// </summary>
        public decimal MaximumHoursPerDay { get; set; }

        /// <summary>
        /// The identifier of the enterprise the payroll record belongs to
        /// </summary>
        public int EnterpriseUID { get; set; }

        /// <summary>
        /// Should this data in the local database be updated on the next sync
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public bool IsUpdated { get; set; }
    }
}
