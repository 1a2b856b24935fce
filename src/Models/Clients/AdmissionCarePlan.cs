using System.Text;

using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;

using IxnoTo.EltaNix.Services.Database;

using Newtonsoft.Json;

using SQLite;

using Splat;


namespace IxnoTo.EltaNix.Models.Clients
{
	/// <summary>
	/// Care plan row keyed by Id (the same Guid as SyncID). Tasks and goals hang off it by
	/// AdmissionCarePlanID.
	/// </summary>
	public class AdmissionCarePlan : ICarePlan
	{
		[JsonIgnore]
		[PrimaryKey]
		public Guid Id
		{
			get
			{
				return SyncID;
			}
			set
			{
				SyncID = value;
			}
		}

		[Ignore]
		public Guid SyncID { get; set; }

		public int EnterpriseUID { get; set; }

		[Indexed]
		[JsonIgnore]
		public Guid AdmissionID { get; set; }

		public int AdmissionCarePlanUID { get; set; }

		public int AdmissionUID { get; set; }

		public int CarePlanUID { get; set; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public bool IsCDS { get; set; }

		public string AdmissionTypeAbbreviation { get; set; }

		public TaskNoteRequirementOptions TaskNoteRequirement { get; set; }

		public VisitNoteRequirementOptions VisitNoteRequirement { get; set; }

		public bool ShouldTrackTravelTime { get; set; }

		public bool ShouldTrackMileage { get; set; }

		public string TravelTimeLabel { get; set; }

		public bool ClientSignatureRequired { get; set; }

		public bool WorkerSignatureRequired { get; set; }

		public bool RequireSchedule { get; set; }

		public string Disciplines { get; set; }

		/// <summary>
		/// If true, when the user 
		/// starts or makes changes to a visit,
		/// when the user hits 'next'
		/// to go to the client selection
		/// all of the clients
		/// will default to on
		/// </summary>
		public bool SelectAllClientsOnStart { get; set; }

		/// <summary>
		/// User to service comma delimited list
		/// of service UIDs. From server query
		/// </summary>
		public string ServiceUIDList { get; set; }

		/// <summary>
		/// VNA Care Plan, Therapy Care Plan no goals is none of the plans (maybe vna?) has goals and objectives attached to it
		/// </summary>
		public CarePlanTypes CarePlanType { get; set; }

		private List<int> _ServiceUIDs;
		[Ignore]
		[JsonIgnore]
		public List<int> ServiceUIDs
		{
			get
			{
				// Parsed once and cached, so later changes to ServiceUIDList are not seen.
				// Example: "3,7" gives [3, 7]. A blank or non-numeric entry, as in "3,,7", makes
				// Convert.ToInt32 throw.
				if (_ServiceUIDs == null)
				{
					_ServiceUIDs = new List<int>();
					if (!String.IsNullOrWhiteSpace(ServiceUIDList))
					{
						foreach (string s in ServiceUIDList.Split(','))
						{
							_ServiceUIDs.Add(Convert.ToInt32(s));
						}
					}
				}

				return _ServiceUIDs;
			}
		}

		private string _TaskDescriptions;
		/// <summary>
		/// making this per admission care plan as it's likely to be shared across Care Plans
		/// but really the same 
		/// </summary>
		[Ignore]
		[JsonIgnore]
		public string TaskDescriptions
		{
			get
			{
				// Built once from TasksDB, one Summary per line joined by CRLF, then cached.
				// Reading it loads and fixes _Tasks.
				if (_TaskDescriptions == null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (AdmissionCarePlanTask t in TasksDB)
					{
						if (sb.Length > 0)
						{
							sb.Append("\r\n");
						}
						sb.Append(t.Summary);
					}
					_TaskDescriptions = sb.ToString();
				}
				return _TaskDescriptions;
			}
		}

		private List<AdmissionCarePlanTask> _Tasks;
		/// <summary>
		/// Note: these get set for the entity as it is downloaded, don't use this for retrieving
		/// the tasks from the database
		/// </summary>
		[Ignore]
		public List<AdmissionCarePlanTask> Tasks
		{
			get
			{
				if (_Tasks == null)
				{
					_Tasks = new List<AdmissionCarePlanTask>();
				}
				return _Tasks;
			}
			set
			{
				_Tasks = value;
			}
		}

		private List<ICarePlanTask> _StandardTasks;
		[Ignore]
		[JsonIgnore]
		public List<ICarePlanTask> StandardTasks
		{
			get
			{
				// A one-time copy of TasksDB. Tasks added or removed later are not reflected here.
				if (_StandardTasks == null)
				{
					_StandardTasks = new List<ICarePlanTask>();
					foreach(AdmissionCarePlanTask t in TasksDB)
					{
						_StandardTasks.Add(t);
					}
				}
				return _StandardTasks;
			}
		}

		[JsonIgnore]
		[Ignore]
		/// <summary>
		/// Determines if tasks are in the list
		/// Note: order of calls matters.
		/// if checking HasTasks and then accessing Tasks
		/// the care plan needs to be saved
		/// </summary>
		public List<AdmissionCarePlanTask> TasksDB
		{
			get
			{
				if (_Tasks == null)
				{
					IDatabaseConnection db = Locator.Current.GetService<IDatabaseConnection>();

					_Tasks = AdmissionCarePlanTaskFactory.GetForAdmissionCarePlanID(db, Id);
				}
				return _Tasks;
			}
			set
			{
				_Tasks = value;
			}
		}

		/// <summary>
		/// Looks only at a list already in memory and never triggers a load. It is false before
		/// Tasks or TasksDB has been set or read, even if rows exist.
		/// </summary>
		public bool HasTasks()
		{
			bool result = _Tasks?.Count > 0;
			return result;
		}

		private List<AdmissionCarePlanGoal> _Goals;
		[Ignore]
		public List<AdmissionCarePlanGoal> Goals
		{
			get
			{
				if (_Goals == null)
				{
					_Goals = new List<AdmissionCarePlanGoal>();
				}
				return _Goals;
			}
			set
			{
				_Goals = value;
			}
		}
		/// <summary>
		/// Like HasTasks, this only sees goals already assigned or created through Goals. Nothing
		/// here loads goals from the database.
		/// </summary>
		public bool HasGoals()
		{
			bool result = _Goals?.Count > 0;
			return result;
		}

		public string Description { get; set; }

		public string CareSummary { get; set; }

		[JsonIgnore]
		[Ignore]
		public bool HasCareSummary
		{
			get
			{
				return !String.IsNullOrWhiteSpace(CareSummary);
			}
		}

		[Ignore]
		public bool Delete { get; set; }

		[Ignore]
		public bool Changed { get; set; }

		/// <summary>
		/// Example: both dates give "Start: 01/05/2024 End: 02/05/2024"; neither date gives "".
		/// </summary>
		[JsonIgnore]
		[Ignore]
		public string EffectiveDates
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (StartDate != null)
				{
					sb.Append("Start: ");
					sb.Append(((DateTime)StartDate).ToString("MM/dd/yyyy"));
				}
				if (EndDate != null)
				{
					if (sb.Length > 0)
					{
						sb.Append(" ");
					}
					sb.Append("End: ");
					sb.Append(((DateTime)EndDate).ToString("MM/dd/yyyy"));
				}
				return sb.ToString();
			}
		}

		[JsonIgnore]
		[Ignore]
		public bool ShowAvailableHours
		{
			get
			{
				// A limit of zero or less means no limit is shown.
				return AllowedHoursWeek > 0;
			}
		}

		[JsonIgnore]
		[Ignore]
		public bool ShowAvailableHoursDay
		{
			get
			{
				return AllowedHoursDay > 0;
			}
		}

		[JsonIgnore]
		[Ignore]
		public decimal CurrentHoursWorkedWeek { get; set; }

		[JsonIgnore]
		[Ignore]
		public decimal CurrentHoursWorkedDay { get; set; }

		[JsonIgnore]
		[Ignore]
		public decimal AllowedHoursDay { get; set; }

		[JsonIgnore]
		[Ignore]
		public decimal AllowedHoursWeek { get; set; }

		[JsonIgnore]
		[Ignore]
		public decimal AuthorizedHours { get; set; }
		[JsonIgnore]
		[Ignore]
		public decimal AuthorizationUtilization { get; set; }

		/// <summary>
		/// The weekly limit is checked first and the daily limit only if the week is not reached. A
		/// limit of 0 disables its check. Example: week 40 allowed, 40 worked gives true.
		/// </summary>
		public bool IsOverWorkedHours()
		{
			bool worked = false;
			if (AllowedHoursWeek > 0)
			{
				worked = CurrentHoursWorkedWeek >= AllowedHoursWeek;
			}
			if (worked == false && AllowedHoursDay > 0)
			{
				worked = CurrentHoursWorkedDay >= AllowedHoursDay;
			}
			return worked;
		}

		public bool IsUserAuthorized(CurrentUser user)
		{
			bool result = false;
			// the start date may be set to a future date
			// pull in any open care plans that don't have a start date too
			if (StartDate == null || (DateTime)StartDate <= DateTime.Now)
			{
				// the end date only holds the day, so add a day and then remove a minute.
				// I.E. the entered date is 10/23/2023, well that means until 10/23/2023 up to 23:59:59
				// whereas the date will be recorded as 10/23/2023 00:00:00, so adding a day to that to pass and removing a minute
				// roughly equates to the expected behavior
				if (EndDate == null || ((DateTime)EndDate).AddDays(1.0).AddMinutes(-1.0) >= DateTime.Now)
				{
					// A plan with no disciplines is open to every user. Otherwise one trimmed,
					// case-sensitive match is enough: plan "RN, LPN" and user "LPN" gives true. A
					// user with no disciplines gets false.
					if (String.IsNullOrWhiteSpace(Disciplines) == true)
					{
						result = true;
					}
					else
					{
						string[] cpDisciplines = Disciplines.Split(',');
						if (!String.IsNullOrWhiteSpace(user.Disciplines))
						{
							foreach (string s in user.Disciplines.Split(','))
							{
								foreach (string d in cpDisciplines)
								{
									if (s.Trim() == d.Trim())
									{
										result = true;
										break;
									}
								}
								if (result)
								{
									break;
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Server tasks are matched to stored tasks by a positive AdmissionCarePlanTaskUID. Matches
		/// take the stored Id and are updated; the rest are inserted.
		/// </summary>
		public void UpdateTasksFromServer(IDatabaseConnection database, AdmissionCarePlan serverVersion)
		{
			bool found = false;

			foreach (AdmissionCarePlanTask t in serverVersion.Tasks)
			{
				found = false;
				t.AdmissionCarePlanID = Id;
				foreach (AdmissionCarePlanTask dbTask in TasksDB)
				{
					if (dbTask.AdmissionCarePlanTaskUID > 0 && dbTask.AdmissionCarePlanTaskUID == t.AdmissionCarePlanTaskUID)
					{
						found = true;
						t.Id = dbTask.Id;
						database.Connection.Update(t);
						break;
					}
				}

				if (found == false)
				{
					database.Connection.Insert(t);
				}
			}

			// TasksDB still holds the list loaded before the inserts, so newly inserted tasks are
			// not re-examined. Stored tasks with UID 0 or a UID the server no longer sends are
			// deleted.
			foreach (AdmissionCarePlanTask dbTask in TasksDB)
			{
				found = false;

				foreach (AdmissionCarePlanTask t in serverVersion.Tasks)
				{
					if (dbTask.AdmissionCarePlanTaskUID > 0 && dbTask.AdmissionCarePlanTaskUID == t.AdmissionCarePlanTaskUID)
					{
						found = true;
						break;
					}
				}

				if (found == false)
				{
					database.Connection.Delete(dbTask);
				}

			}
		}

		[Ignore]
		[JsonIgnore]
		public AuthorizationCheckStatus AuthorizationStatus { get; set; }

		[Ignore]
		[JsonIgnore]
		public string AllowedHoursDescription 
		{ 
			get 
			{
				try
				{
					// Empty string when no authorization status has been set.
					return AuthorizationStatus?.AuthorizizationSummary ?? "";
				}
				catch(Exception e)
				{
					ExceptionHandler.TrackError(e);
					return "";
				}
			} 
		}

		[Ignore]
		[JsonIgnore]
		public bool HoursNotCloseToEnd
		{
			get
			{
				// we don't want to show the buttons or prevent the start button
				// if we don't know
				bool result = true;

				// Unknown data keeps this true so the start button is not blocked. It turns false
				// only when a known lowest-hours figure is under 4; errors are logged and keep
				// true.
				try
				{
                    if (AuthorizationStatus != null)
                    {
                        Common.Utilities.AuthorizationCheckStatus.LowestHoursInformation info = AuthorizationStatus.GetLowestHoursInformation(false);
                        if (info != null)
                        {
                            if (info.LowestHoursType != Common.Utilities.AuthorizationCheckStatus.LowestHours.None)
                            {
                                if (info.Hours < 4)
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                }
				catch (Exception e)
				{
					ExceptionHandler.TrackError(e);
				}
				return result;
			}
		}

		[Ignore]
		[JsonIgnore]
		public bool IsActiveNow
        {
            get
            {
				// A missing start counts as already started. The end date is inclusive: EndDate
				// 10/23 00:00 stays active until 10/24 00:00, one minute later than
				// IsUserAuthorized allows.
				if ((this.StartDate ?? DateTime.MinValue) <= DateTime.Now)
				{
					if (this.EndDate.HasValue)
					{
						return this.EndDate.Value.AddDays(1.0) > DateTime.Now;
					}
					return true;
				}
				return false;
            }
		}

		[Ignore]
		[JsonIgnore]
		public bool ShowStartButton { get; set; } = true;
	}
}
