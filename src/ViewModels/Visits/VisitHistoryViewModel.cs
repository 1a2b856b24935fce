/*
 * Lists the current worker's visits in one of three modes chosen by the page type: history from
 * the last 31 days, visits waiting to sync, or incomplete exception visits. The PageType query
 * string sets the mode, Refresh reloads with it, and Initialize queries the database on a
 * background task. Initialize then replaces the collection and raises a notification for every
 * property. IsRunning marks loading, so the empty state appears only after a load ends.
 */
using System.Collections.ObjectModel;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    using Common = IxnoTo.EltaNix.Common;
    [QueryProperty("PageType", "PageType")]
    public class VisitHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true so HasZeroVisits reads false before the first load.
        /// </summary>
        public bool IsRunning { get; set; } = true;
        private Common.PageType _PageType = Common.PageType.History;
        private ObservableCollection<Visit> _Visits = new ObservableCollection<Visit>();

        public VisitHistoryViewModel()
        {
            Title = "History";
        }

        public String PageType
        {
            get => ((int)_PageType).ToString();
            set
            {
                if (value != null)
                {
                    try
                    {
                        // Example: "2" casts to the enum value 2. Non-numeric text makes Convert
                        // throw and falls back to History, and so does null. Numbers outside the
                        // enum cast without error and match no case in Initialize, which then
                        // yields an empty list.
                        _PageType = (Common.PageType)Convert.ToInt32(value);
                    }
                    catch
                    {
                        _PageType = Common.PageType.History;
                    }
                }
                else
                {
                    _PageType = Common.PageType.History;
                }
            }
        }

        public async Task Refresh()
        {
            await this.Initialize(_PageType);
        }

        public async Task Initialize(Common.PageType pageType)
        {
            this.IsRunning = true;
            // Notifies before the query so the view shows the loading state.
            OnPropertyChanged(null);

            _PageType = pageType;
            // Empties the displayed collection so old rows disappear during the load.
            _Visits.Clear();

            var visits = new ObservableCollection<Visit>();

            try
            {
                List<Visit> list = null;
                switch (pageType)
                {
                    case Common.PageType.History:
                        // Task.Run keeps the database read off the calling thread. The history
                        // window starts 31 days before DateTime.Now.
                        list = await Task.Run(() => VisitFactory.GetAll(this.Database, AuthenticationService.CurrentUser.WorkerUID, DateTime.Now.AddDays(-31), AuthenticationService.CurrentUser.EnterpriseUID));
                        Title = "History";
                        break;
                    case Common.PageType.VisitsPendingSync:
                        list = await Task.Run(() => VisitFactory.GetPendingSync(this.Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID));
                        Title = "Visit Pending Syncronization";
                        break;
                    case Common.PageType.VisitExceptions:
                        list = await Task.Run(() => VisitFactory.GetIncomplete(this.Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID));
                        Title = "Exception Visits";
                        break;
                }

                // The list stays null when the page type matches no case.
                if (list != null)
                {
                    foreach (var v in list)
                    {
                        visits.Add(v);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is tracked and swallowed, leaving an empty list, and IsRunning is
                // still cleared below.
                ExceptionHandler.TrackError(e);
            }

            this.IsRunning = false;

            // The collection is replaced, not refilled, so the full refresh below is what makes
            // bindings pick up the new Visits.
            _Visits = visits;

            OnPropertyChanged(null);
        }

        public ObservableCollection<Visit> Visits => _Visits;

        public bool HasVisits => _Visits.Count > 0;

        /// <summary>
        /// Stays false while loading, so the empty message cannot flash before results arrive.
        /// </summary>
        public bool HasZeroVisits => _Visits.Count == 0 && !IsRunning;

        public void OpenVisit(Guid transactionID)
        {
            this.RoutingService.NavigateTo($"HistoryVisitDetailPage?VisitID={transactionID}");
        }
    }
}
