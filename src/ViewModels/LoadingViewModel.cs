/*
 * Picks the first page after loading: Init sends a logged-in user to MainPage and anyone else to
 * LoginPage.
 */
#region Using Directives

using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Routing;
using Splat;
using System;

#endregion

namespace IxnoTo.EltaNix.ViewModels
{
    public class LoadingViewModel : BaseViewModel
    {
        #region Fields

        private readonly IRoutingService _RoutingService;

        #endregion

        #region Constructor

        /// <summary>
        /// When no routing service is passed, the one registered with the Splat locator is used.
        /// </summary>
        public LoadingViewModel(IRoutingService routingService = null)
        {
            _RoutingService = routingService ?? Locator.Current.GetService<IRoutingService>();
        }

        #endregion

        #region Methods
        /// <summary>
        /// As an async void method, it returns to the caller at the first await, so callers cannot
        /// await the navigation.
        /// </summary>
        public async void Init()
        {
            if(AuthenticationService.IsLoggedIn())
            {
                await _RoutingService.NavigateTo("///MainPage");
            }
            else
            {
                await _RoutingService.NavigateTo("///LoginPage");

            }
          
        }

        #endregion
    }
}
