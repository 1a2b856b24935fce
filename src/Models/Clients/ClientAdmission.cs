namespace IxnoTo.EltaNix.Models.Clients;

public class ClientAdmission
{
	public ClientAdmission()
	{

	}

	public int ClientUID { get; set; }
	public int AdmissionUID { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string MiddleName { get; set; }
	public DateTime? BirthDate { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string FullName
	{
		get
		{
			// without : $"{FirstName} {MiddleName} {LastName}", MiddleName may or may not be null
			// - First Name + a space, if a value exists what would be Middle Name + a space, Last Name
			return $"{FirstName} {MiddleName} {LastName}".Replace("  ", " ");
		}
	}

	public string CityState 
	{
		get
		{
			// Null parts become empty, so a missing State leaves a trailing space.
			return City + " " + State;
		}
	}

}
