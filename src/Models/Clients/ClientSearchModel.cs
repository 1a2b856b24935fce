/*
 * Holds search inputs: a name, client and admission numbers, and a device identifier.
 */
namespace IxnoTo.EltaNix.Models.Clients;

public class ClientSearchModel
{
    public Guid DeviceUUID { get; set; } = Guid.Empty;
    public ClientSearchModel()
	{
		
	}
	public string Name { get; set; }
	public int ClientUID { get; set; }
	public int AdmissionUID { get; set; }

}
