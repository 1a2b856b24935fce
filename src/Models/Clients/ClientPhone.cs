/*
 * Phone record for an entity, stored in SQLite and carried in JSON as SyncID. Its helpers format
 * the number, label its type and decide whether it is currently active.
 */
using IxnoTo.EltaNix.Common.Utilities;
using Newtonsoft.Json;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class ClientPhone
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
    public int PhoneUID { get; set; }
    public PhoneTypes PhoneType { get; set; }
    public string PhoneNumber { get; set; }
    public string CountryCode { get; set; }
    public string Extension { get; set; }
    public short Status { get; set; }
    public short EntityType { get; set; }
    public int EntityUID { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }

    [JsonIgnore]
    [Ignore]
    public string FormattedPhone
    {
        get
        {
            return StringUtil.FormatPhoneNumber(PhoneNumber);
        }
    }

    /// <summary>
    /// For example, a Mobile phone gives "Mobile: " followed by the number as StringUtil formats
    /// it.
    /// </summary>
    public string FormattedPhoneAndType
    {
        get
        {
            string phoneType = GetPhoneTypeDescription();
            return phoneType + ": " + StringUtil.FormatPhoneNumber(PhoneNumber);
        }
    }

    /// <summary>
    /// Only Home, Work and Mobile get their own label. Fax, Telephony, Other, Unreachable and any
    /// undefined value all read as Other.
    /// </summary>
    public string GetPhoneTypeDescription()
    {
        string retVal = "Other";
        switch (PhoneType)
        {
            case PhoneTypes.Home:
                retVal = "Home"; break;
            case PhoneTypes.Work:
                retVal = "Work"; break;
            case PhoneTypes.Mobile:
                retVal = "Mobile"; break;
            default:
                break;
        }
        return retVal;
    }

    public int EnterpriseUID { get; set; }

    [Ignore]
    public bool Delete { get; set; }

    [Ignore]
    public bool Changed { get; set; }

    /// <summary>
    /// Uses the same rule as ClientAddress.IsActive: status 1, with either no end date or one later
    /// than the current time.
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

    public enum PhoneTypes
    {
        Home = 0,
        Work = 1,
        Mobile = 2,
        Fax = 3,
        Telephony = 4,
        Other = 5,
        Unreachable = 6
    }
}
