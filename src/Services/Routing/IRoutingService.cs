/*
 * Declares Shell navigation: going back on the page or modal stack, optionally animated, and
 * moving to a route, with parameters, as root, or at the top.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services.Routing
{
    public interface IRoutingService
    {
        Task GoBack();

        Task GoBack(bool animated);

        Task GoBackModal();

        Task GoBackModal(bool animated);

        Task NavigateTo(string route, bool root);

        Task NavigateToTop(string route);

        Task NavigateTo(string route);

        Task NavigateTo(string route, IDictionary<string, object> parameters);

        Task NavigateTo(Microsoft.Maui.Controls.ShellNavigationState route);
    }
}
