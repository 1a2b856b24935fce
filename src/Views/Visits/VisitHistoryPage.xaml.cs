/*
 * Lists visits through a bound view model, refreshing it on a pool thread half a second after each
 * appearance and opening a tapped visit by its id.
 */
using IxnoTo.EltaNix.ViewModels.Visits;
using System.Threading;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitHistoryPage : ContentPage
{
    internal VisitHistoryViewModel ViewModel { get; set; } = new VisitHistoryViewModel();

    public VisitHistoryPage()
    {
        InitializeComponent();

        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        ThreadPool.QueueUserWorkItem(Initialize);
    }

    internal void Initialize(object state)
    {
        Thread.Sleep(500);

        ViewModel.Refresh().ContinueWith(x =>
        {
        });
    }

    private void lvwVisits_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        Visit visit = e.SelectedItem as Visit;
        if (visit != null)
        {
            // Clearing re-raises this handler with a null item, which the check above skips, and
            // lets the same row be picked again.
            this.lvwVisits.SelectedItem = null;

            ViewModel.OpenVisit(visit.Id);
        }
    }
}
