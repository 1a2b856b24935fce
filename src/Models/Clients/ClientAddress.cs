/*
 * Address row for an entity, stored in SQLite and sent as JSON under SyncID. Computed helpers give
 * a display line, say whether GPS coordinates exist, and say whether the address is currently
 * active.
 */
using IxnoTo.EltaNix.Services.Database;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class ClientAddress
{
	[JsonIgnore]
	[PrimaryKey]
	public Guid Id
	{
		get { return SyncID; }
		set { SyncID = value; }
	}

	[Ignore]
	public Guid SyncID { get; set; }
	public int AddressUID { get; set; }
	public int EnterpriseUID { get; set; }
	public int AddressType { get; set; }  // Home, Alternate, etc
	public short EntityType { get; set; }
	[Indexed]
	public int EntityUID { get; set; }
	public short Status { get; set; }
	public string Street1 { get; set; }
	public string Street2 { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string Zip { get; set; }
	public DateTime? StartDate { get; set; }
	public DateTime? EndDate { get; set; }
	public string County { get; set; }
	public decimal Latitude { get; set; }
	public decimal Longitude { get; set; }
	public bool OverrideGPS { get; set; }

	// Directions for this client / access (optional)
	public string Directions { get; set; }

	[Ignore]
	public string CityStateZip
	{
		get
		{
			return $"{City}, {State} {Zip}";
		}
	}

	[Ignore]
	public bool HasDirections
	{
		get
		{
			return !string.IsNullOrWhiteSpace(Directions);
		}
	}

	[Ignore]
	public bool Delete { get; set; }

	[Ignore]
	public bool Changed { get; set; }
	[JsonIgnore]
	[Ignore]
	public bool HasGeoLocation
	{
		get
		{
			// A coordinate that is exactly zero on either axis counts as having no location.
			return Latitude != 0 && Longitude != 0;
		}
	}

	/// <summary>
	/// Only status 1 can be active. An end date must still be later than the current time, and no
	/// end date means open-ended.
	/// </summary>
	public bool IsActive()
	{
		if (Status == 1)
		{
			if (EndDate.HasValue)
				return EndDate.Value > DateTime.Now;
			else
				return true;
		}
		return false;
	}

}
