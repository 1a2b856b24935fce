/*
 * Holds one ClientAdmission in memory as the current selection; nothing here persists or checks
 * it.
 */
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Services
{
    public class CacheService : ICacheService
    {
        public ClientAdmission SelectedClientAdmission { get; set; }
    }
}
