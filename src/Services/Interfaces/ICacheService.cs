using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Provides access to current conditions and can store temporary data.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>
        /// Gets or sets the selected client admission.
        /// </summary>
        /// <value>The selected client admission.</value>
        ClientAdmission SelectedClientAdmission { get; set; }
    }
}
