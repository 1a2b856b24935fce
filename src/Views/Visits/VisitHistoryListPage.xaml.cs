/*
 * Code-behind for a visit history list: it binds a history view model, loads it on a thread-pool
 * thread half a second after the page appears, and opens the visit a user taps.
 */
using IxnoTo.EltaNix.ViewModels.Visits;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitHistoryListPage
{
	internal VisitHistoryViewModel ViewModel { get; set; } = new VisitHistoryViewModel();

    public VisitHistoryListPage()
	{
		InitializeComponent();

        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        System.Threading.ThreadPool.QueueUserWorkItem(Initialize!);
    }

    internal void Initialize(object? state)
    {
        System.Threading.Thread.Sleep(500);

        ViewModel
            .Initialize(PageType.History)
            .ContinueWith((x) =>
            {
            });
    }

    private void lvwVisits_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is Visit visit)
        {
            // Clearing the selection lets the same visit be tapped again, because ItemSelected
            // fires only when the selection changes.
            lvwVisits.SelectedItem = null;

            ViewModel.OpenVisit(visit.Id);
        }
    }
}
