/*
 * Client record stored in SQLite and exchanged as JSON. It also carries many display-only
 * properties, marked Ignore and JsonIgnore, that other code computes or assigns at run time.
 * Geofence state comes in through IsInRange, GeofenceDistance and DistanceToRange, whose setters
 * raise PropertyChanged so bound views refresh the icon, colour and start button. The hours and
 * authorization properties read values and an AuthorizationCheckStatus assigned elsewhere, and
 * GetAddresses caches addresses loaded through ClientAddressFactory.
 */
using System.ComponentModel;
using System.Text;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class Client : INotifyPropertyChanged
{

	public event PropertyChangedEventHandler PropertyChanged;

	protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
	{
		if (PropertyChanged != null)
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	[JsonIgnore]
	[PrimaryKey]
	public Guid Id
	{
		get { return SyncID; }
		set { SyncID = value; }
	}

	[Indexed]
	public int ClientUID { get; set; }
	public int EnterpriseUID { get; set; }
	public string FirstName { get; set; }
	public string MiddleName { get; set; }
	public string LastName { get; set; }
	public DateTime? BirthDate { get; set; }
	public string Gender { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string Street { get; set; }
	public ClientTypes ClientType { get; set; }
	public string RoomNumber { get; set; }
    public int? OverrideGPSMaxRangeFeet { get; set; }

    [Ignore]
    public Guid SyncID { get; set; }

    [Ignore]
	public bool Delete { get; set; }

	[Ignore]
	public bool Changed { get; set; }

	/// <summary>
	/// Derived from the name fields, and the empty setter discards any assigned value. A null name
	/// part concatenates as empty, so a missing first name leaves a leading space.
	/// </summary>
	[JsonIgnore]
	[Ignore]
	public string FullName
	{
		get
		{
			return FirstName + " " + LastName;
		}
		set { }
	}

	[JsonIgnore]
	[Ignore]
	public string FullNameAndLocation
	{
		get
		{
			return FirstName + " " + LastName + " - " + City + " " + State;
		}
		set { }
	}

	[JsonIgnore]
	[Ignore]
	public string DisplayName
	{
		get
		{
			return LastName + ", " + FirstName + " " + MiddleName;
		}
		set { }
	}

	[JsonIgnore]
	[Ignore]
	public string CityState
	{
		get
		{
			return City + " " + State;
		}
		set { }
	}

	[JsonIgnore]
	private bool _IsInRange = false;
	[JsonIgnore]
	private long _GeofenceDistance = 0;
	[JsonIgnore]
	private string _DistanceToRange = "";
	[JsonIgnore]
	private List<ClientAddress> _Addresses;

	/// <summary>
	/// Returns the OK icon when starting is allowed and the worker is inside the fence. It returns
	/// the warning icon when the enterprise allows starting outside the fence and the worker is
	/// outside. It returns the error icon when starting is not allowed, including when Enterprise
	/// is not set.
	/// </summary>
	[JsonIgnore]
	[Ignore]
	public string GeofenceIcon
	{
		get
		{
			if (ShowStartButton)
			{
				if (IsInRange)
					return "visitstatusok.png";
				else
					return "warning.png";
			}
			else
				return "error.png";
		}
	}

	[JsonIgnore]
	[Ignore]
	public Microsoft.Maui.Graphics.Color GPSBackgroundColor
	{
		get
		{
			if (IsInRange)
				return Definitions.White;
			else
				return Definitions.LightGray;
		}
	}

	[JsonIgnore]
	[Ignore]
	public MobileSupport Enterprise { get; set; }

	/// <summary>
	/// With no Enterprise assigned the button stays hidden. Otherwise, the enterprise setting that
	/// allows clock-in outside the fence overrides the range check.
	/// </summary>
	[JsonIgnore]
	[Ignore]
	public bool ShowStartButton
	{
		get
		{
			if (Enterprise != null)
			{
				if (Enterprise.AllowClockInOutsideFence)
					return true;
				else
					return _IsInRange;
			}
			else
				return false;
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool IsInRange
	{
		get { return _IsInRange; }
		// The icon, range and colour notifications fire only on a real change. ShowStartButton is
		// announced every time, since it also depends on Enterprise, which raises no notification
		// of its own.
		set
		{
			if (_IsInRange != value)
			{
				_IsInRange = value;
				OnPropertyChanged("GeofenceIcon");
				OnPropertyChanged("IsInRange");
				OnPropertyChanged("GPSBackgroundColor");
			}
			OnPropertyChanged("ShowStartButton");
		}
	}

	[JsonIgnore]
	[Ignore]
	public long GeofenceDistance
	{
		get
		{
			return _GeofenceDistance;
		}
		set
		{
			if (value != _GeofenceDistance)
			{
				_GeofenceDistance = value;
				OnPropertyChanged("GeofenceDistance");
			}
		}
	}

	[JsonIgnore]
	[Ignore]
	public string DistanceToRange
	{
		get
		{
			return _DistanceToRange;
		}
		set
		{
			// Null is stored as an empty string, so bindings and the comparison below never see
			// null.
			if (value == null)
			{
				value = "";
			}
			if (value != _DistanceToRange)
			{
				_DistanceToRange = value;
				OnPropertyChanged("DistanceToRange");
			}
		}
	}

	[JsonIgnore][Ignore]
	public List<Admission> AdmissionList { get; set; } = new List<Admission>();

	/// <summary>
	/// Loads the addresses effective today on the first call and keeps them in _Addresses. Later
	/// calls return the same list without querying, whatever database is passed.
	/// </summary>
	public List<ClientAddress> GetAddresses(IDatabaseConnection database)
	{
		if (_Addresses == null)
		{
			_Addresses = new List<ClientAddress>();

			List<ClientAddress> addresses = ClientAddressFactory.GetForClient(database, ClientUID, EnterpriseUID, DateTime.Today);
			foreach (var address in addresses)
			{
				_Addresses.Add(address);
			}
		}
		return _Addresses;
	}

	[JsonIgnore]
	[Ignore]
	public string AdmissionListString
	{
		get
		{
			// Joins non-blank admission type abbreviations with commas; for example, abbreviations
			// A, blank and B give "A, B". A null or empty list gives an empty string.
			if (AdmissionList?.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				foreach (var admission in AdmissionList)
				{
					if (!String.IsNullOrWhiteSpace(admission.AdmissionTypeAbbreviation))
					{
						if (sb.Length > 0)
							sb.Append(", ");
						sb.Append(admission.AdmissionTypeAbbreviation);
					}
				}
				return sb.ToString();
			}
			else
				return "";
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool NotShowHoursWorked
	{
		get
		{
			return !ShowHoursWorked;
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool ShowHoursWorked
	{
		// A null AdmissionList makes the lifted comparison false, so hours are hidden. Zero or one
		// admission shows them, and two or more hide them.
		get
		{
			// check for multiple admissions on calendar page only
			if (AdmissionList?.Count < 2)
				return true;
			return false;
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool ShowAvailableHours
	{
		get
		{
			return AllowedHoursWeek > 0 && ShowHoursWorked;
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
	public decimal AllowedHoursWeek { get; set; }

	[JsonIgnore]
	[Ignore]
	public decimal AllowedHoursDay { get; set; }

	[JsonIgnore]
	[Ignore]
	public decimal AuthorizedHours { get; set; }

	[JsonIgnore]
	[Ignore]
	public decimal AuthorizationUtilization { get; set; }

	[JsonIgnore]
	[Ignore]
	public string AuthorizationSummaryPeriod
	{
		get
		{
			try
			{
				return AuthorizationStatus?.AuthorizationSummaryPeriod ?? "";
			}
			catch (Exception ex)
			{
				ex.TrackError();
				return "";
			}
		}
	}


	[JsonIgnore]
	[Ignore]
	public string AllowedHoursDescription
	{
		get
		{
			try
			{
				return AuthorizationStatus?.AuthorizizationSummary ?? "";
			}
			catch (Exception ex)
			{
				ex.TrackError();
				return "";
			}
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool HoursNotCloseToEnd
	{
		get
		{
			// Defaults to true, so a missing status, no lowest-hours type, or a tracked exception
			// all count as not close to the end. For example, 3.5 hours left on a tracked type
			// gives false, while 4 hours gives true.
			bool hoursToEnd = true;
			try
			{
				if (AuthorizationStatus != null)
				{
					var info = AuthorizationStatus.GetLowestHoursInformation(false);
					if (info != null && info.LowestHoursType != AuthorizationCheckStatus.LowestHours.None && info.Hours < 4)
					{
						// less than 4 hours remaining 
						hoursToEnd = false;
					}
				}
			}
			catch (Exception ex)
			{
				ex.TrackError();
			}
			return hoursToEnd;
		}
	}


    [JsonIgnore]
    [Ignore]
    public AuthorizationCheckStatus AuthorizationStatus { get; set; }

	/// <summary>
	/// The weekly limit is checked first, and the daily one only when the week is not exceeded; a
	/// limit of zero or less is skipped. For example, 40 weekly hours allowed with 30 worked, and 8
	/// daily hours allowed with 8 worked, returns true.
	/// </summary>
	public bool IsOverWorkedHours()
	{
		bool overHours = false;
		if (AllowedHoursWeek > 0)
		{
			overHours = CurrentHoursWorkedWeek >= AllowedHoursWeek;
		}

		if (!overHours && AllowedHoursDay > 0)
		{
			overHours = CurrentHoursWorkedDay >= AllowedHoursDay;
		}
		return overHours;
	}

	[JsonIgnore]
	[Ignore]
	public bool ShowAvailableHoursDay
	{
		get
		{
			return AllowedHoursDay > 0 && ShowHoursWorked;
		}
	}

	[JsonIgnore]
	[Ignore]
	public bool ShowAuthorizationButton
	{
		get
		{
			return AdmissionList?.Count > 0;
		}
	}

	public enum ClientTypes
	{
		Unknown = 0,
		CareReceiver = 1,  // Person being cared for
		Group = 2 // Entity responsible for the care of a person
	}
}
