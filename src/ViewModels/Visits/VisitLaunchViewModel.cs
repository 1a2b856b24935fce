using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Services.Routing;
using Microsoft.Maui.ApplicationModel;
using Splat;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    /// <summary>
    /// This viewmodel exists solely to support redirecting a user from the visits tab of the site navigation bar into an active visit if one exists, or the client selection page if one does not exist.
    /// </summary>
    public class VisitLaunchViewModel : BaseViewModel
    {
        public VisitLaunchViewModel() { }

        public void Redirect()
        {
            // The database lookup runs on a thread pool thread to keep the UI thread free.
            ThreadPool.QueueUserWorkItem(o =>
            {
                this.RedirectAsync();
            });
        }

        private void RedirectAsync()
        {
            var login = AuthenticationService.CurrentUser;
            if (login != null)
            {
                //Check the local database for active visit
                var visit = VisitFactory.GetCurrentVisit(this.Database, login.WorkerUID, login.EnterpriseUID, false);
                var rs = Locator.Current.GetService<IRoutingService>();
                // Navigation must happen on the main thread, so it is posted back there.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // A null visit or an empty id counts as having no active visit.
                    if (visit == null || visit.Id == Guid.Empty)
                        await rs.NavigateTo("VisitSelectClientPage", true);
                    else
                        await rs.NavigateTo($"VisitDetailPage?VisitID={visit.Id}", true);
                });
            }
            else
            {
                // Without a signed-in user no navigation happens; only an error event is logged.
                ExceptionHandler.TrackErrorEvent("VisitLaunchViewModel.RedirectAsync", "Message", "Current User is null");
            }
        }
    }
}
