/*
 * Represents one client inside a group visit, stored in SQLite under its parent visit's VisitID,
 * with scheduled time, admission and care-plan links, and a lazily loaded list of visit tasks.
 * InitializeTasks merges the active care plan's standard tasks into that list, updating matching
 * tasks and appending missing ones in plan order. IsValid then checks the tasks and the care
 * plan's visit-note rule before the client can be accepted. The database and the care plan are
 * both fetched through Splat's Locator on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Newtonsoft.Json;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services.Database;
using Splat;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitGroupClient
    {
        [JsonIgnore]
        private List<VisitTask> _TaskCodes;

        private AdmissionCarePlan _AdmissionCarePlan;

        public VisitGroupClient()
        {

        }

        /// <summary>
        /// Copies the visit's Id and the admission's client, name and room fields; Id itself stays
        /// Guid.Empty, and no tasks are loaded here.
        /// </summary>
        public VisitGroupClient(Visit v, AdmissionInfo a)
        {
            VisitID = v.Id;
            ClientUID = a.ClientUID;
            FirstName = a.FirstName;
            LastName = a.LastName;
            MiddleName = a.MiddleName;
            AdmissionUID = a.AdmissionUID;
            RoomNumber = a.RoomNumber;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid VisitID { get; set; }

        public int ClientUID { get; set; }

        public int AdmissionUID { get; set; }

        public int AdmissionCarePlanUID { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Not a column: it mirrors ScheduledStartTime, so JSON carries the scheduled time under
        /// StartTime while the database stores it as ScheduledStartTime.
        /// </summary>
        [Ignore]
        public DateTime? StartTime
        {
            get
            {
                return ScheduledStartTime;
            }

        }
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Stored in the table but excluded from JSON, where StartTime and Quantity expose these
        /// values instead.
        /// </summary>
        [JsonIgnore]
        public DateTime? ScheduledStartTime { get; set; }

        [JsonIgnore]
        public decimal ScheduledDuration { get; set; }

        [Ignore]
        public decimal Quantity
        {
            get
            {
                return ScheduledDuration;
            }
        }
        public string RoomNumber { get; set; }

        public int ServiceUID { get; set; }

        [Ignore]
        [JsonIgnore]
        public DateTime? ScheduledEndTime
        {
            get
            {
                // The end is the start plus the duration read as hours, so 09:00 with 1.5 gives
                // 10:30; the result is null when there is no start.
                return ScheduledStartTime?.AddHours((double)ScheduledDuration);
            }
        }

        [Ignore]
        [JsonIgnore]
        public string FormattedScheduledStartAndEndTime
        {
            get
            {
                if (ScheduledStartTime == null || ScheduledEndTime == null)
                {
                    return null;
                }

                // Produces text such as "09:00 AM - 10:30 AM", using the current culture's AM/PM
                // designator, or null without a scheduled start.
                return FormattedScheduledStartTime + " - " + FormattedScheduledEndTime;
            }
        }

        [Ignore]
        [JsonIgnore]
        public string FormattedScheduledStartTime
        {
            get
            {
                return ScheduledStartTime?.ToString("hh:mm tt");
            }
        }

        [Ignore]
        [JsonIgnore]
        public string FormattedScheduledEndTime
        {
            get
            {
                return ScheduledEndTime?.ToString("hh:mm tt");
            }
        }

        [Ignore]
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                return TasksAreValid() && VisitNoteRequirementMet();
            }
        }

        /// <summary>
        /// An unselected client always passes. A selected client fails when any narrative is
        /// required but blank or flagged incomplete. Otherwise it passes if any task has a status
        /// other than No, or if none of its entries is a task at all. For example, one task left at
        /// No with no narratives fails.
        /// </summary>
        private bool TasksAreValid()
        {
            bool thereIsAtLeastOneTaskDone = false;

            if (IsSelected)
            {
                bool thereIsAtleastOnsTask = false;
                bool arrayAllNarrativesAreValid = true;
                bool thereIsAtLeastOneNarrativeInvalid = false;

                foreach (VisitTask t in this.TaskCodes)
                {
                    if (t.IsTask)
                    {
                        thereIsAtleastOnsTask = true;
                    }

                    if (t.Status != VisitTask.Statuses.No)
                    {
                        thereIsAtLeastOneTaskDone = true;
                    }
                    
                    if (t.IsNarrative)
                    {
                        if (t.IsValueRequired)
                        {
                            if (string.IsNullOrWhiteSpace(t.StringValue))
                            {
                                thereIsAtLeastOneNarrativeInvalid = true;
                            }
                            else
                            {
                                arrayAllNarrativesAreValid = true;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(t.StringValue))
                        {
                            arrayAllNarrativesAreValid = true;
                        }

                        if (t.IsNarativeIncomplete)
                        {
                            thereIsAtLeastOneNarrativeInvalid = true;
                        }
                    }
                }

                // An invalid narrative overrides any completed tasks.
                if (thereIsAtLeastOneNarrativeInvalid)
                {
                    thereIsAtLeastOneTaskDone = false;
                }
                else if (!thereIsAtLeastOneTaskDone && !thereIsAtleastOnsTask && arrayAllNarrativesAreValid)
                {
                    thereIsAtLeastOneTaskDone = true;
                }

            }
            else
            {
                thereIsAtLeastOneTaskDone = true;
            }

            return thereIsAtLeastOneTaskDone;
        }

        private bool VisitNoteRequirementMet()
        {
            Func<bool> thereIsAtLeastOneValidNarativeInTheOpenStatus = delegate ()
            {
                return TaskCodes.Any(tc => tc.HasValidNarative);
            };

            // With no care plan, or a requirement outside these three, no note is needed.
            // RequiredOnAll always needs a valid narrative, RequiredOnComplete only when the
            // client is selected, and RequiredOnIncomplete only when it is not.
            switch (AdmissionCarePlan?.VisitNoteRequirement)
            {
                case VisitNoteRequirementOptions.RequiredOnAll:
                    return thereIsAtLeastOneValidNarativeInTheOpenStatus();
                case VisitNoteRequirementOptions.RequiredOnComplete:
                    return !IsSelected || thereIsAtLeastOneValidNarativeInTheOpenStatus();
                case VisitNoteRequirementOptions.RequiredOnIncomplete:
                    return IsSelected || thereIsAtLeastOneValidNarativeInTheOpenStatus();
            }

            return true;
        }

        public string GetFullName()
        {
            if (!string.IsNullOrWhiteSpace(MiddleName))
            {
                return $"{FirstName} {MiddleName} {LastName}";
            }

            return FirstName + " " + LastName;
        }

        [Ignore]
        public List<VisitTask> TaskCodes
        {
            get
            {
                // Tasks are loaded on first access, keyed by this record's own Id, and cached;
                // assigning a list replaces the cache.
                if (_TaskCodes == null)
                {
                    _TaskCodes = VisitTaskFactory.GetForVisitID(this.Id);
                }

                return _TaskCodes;
            }
            set
            {
                _TaskCodes = value;
            }
        }

        private IDatabaseConnection GetDatabase()
        {
            return Locator.Current.GetService<IDatabaseConnection>();
        }

        public void InitializeTasks()
        {
            // Without an admission there is no care plan to draw from; otherwise the first care
            // plan for the admission that is active now is used, and nothing changes if none is.
            if (AdmissionUID == 0)
            {
                return;
            }

            AdmissionCarePlan ap = AdmissionCarePlanFactory.GetForAdmissionUID(GetDatabase(), this.AdmissionUID).Where(acp => acp.IsActiveNow).FirstOrDefault();

            if (ap == null)
            {
                return;
            }

            InitializeTasks(ap);
        }

        public void InitializeTasks(ICarePlan carePlan)
        {
            // The plan's UID is recorded even when it has no standard tasks, which also enables
            // the lazy AdmissionCarePlan lookup below.
            this.AdmissionCarePlanUID = carePlan.AdmissionCarePlanUID;

            if (carePlan.StandardTasks != null)
            {
                bool taskFound = false;
                short taskOrder = 0;

                if (_TaskCodes == null)
                {
                    _TaskCodes = VisitTaskFactory.GetForVisitID(this.Id);
                }

                foreach (ICarePlanTask cpt in carePlan.StandardTasks)
                {
                    taskFound = false;
                    // Order numbers follow the plan's task sequence starting at 1, so the third
                    // standard task gets order 3 whether it is new or already present.
                    taskOrder++;

                    foreach (VisitTask t in this.TaskCodes.Where(x => x.TaskCodeUID == cpt.TaskCodeUID))
                    {
                        // Type 0 tasks take the plan's Summary as their description; other types
                        // take Description. TaskDetails is copied either way, and only the first
                        // existing task with the same TaskCodeUID is updated.
                        if (cpt.TaskType == 0)
                        {
                            t.Description = cpt.Summary;
                        }
                        else
                        {
                            t.Description = cpt.Description;
                            t.TaskDetails = cpt.TaskDetails;
                        }
                        t.TaskType = cpt.TaskType;
                        t.TaskDetails = cpt.TaskDetails;

                        taskFound = true;
                        break;
                    }

                    // Plan tasks with no matching visit task are appended, converted with their
                    // plan order.
                    if (!taskFound)
                    {
                        TaskCodes.Add(cpt.ToVisitTask(taskOrder));
                    }
                }
            }
        }

        public bool HasTaskCodes()
        {
            // Checks only the cached list, so it reports false without triggering the database
            // load that TaskCodes would.
            return _TaskCodes != null && _TaskCodes.Count > 0;
        }

        [JsonIgnore]
        [Ignore]
        public AdmissionCarePlan AdmissionCarePlan
        {
            get
            {
                // The plan is loaded once and only when AdmissionCarePlanUID is set, using the
                // parent visit's EnterpriseUID to scope the lookup.
                if (_AdmissionCarePlan == null && AdmissionCarePlanUID > 0)
                {
                    Visit v = VisitFactory.GetVisitForTransactionID(Locator.Current.GetService<IDatabaseConnection>(), this.VisitID);

                    _AdmissionCarePlan = AdmissionCarePlanFactory.GetForAdmissionCarePlanUID(Locator.Current.GetService<IDatabaseConnection>(), this.AdmissionCarePlanUID, v.EnterpriseUID);
                }

                return _AdmissionCarePlan;
            }
        }
    }
}
