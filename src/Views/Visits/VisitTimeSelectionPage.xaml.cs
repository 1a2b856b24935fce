/*
 * Lets the user set times on the visit service's current visit. On each appearance the view model
 * and the visit panel are bound to that visit, and Done navigates back through the routing
 * service.
 */
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.ViewModels.Visits;
using Splat;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitTimeSelectionPage : ContentPage
{
    internal VisitTimeSelectionModalPageModel ViewModel { get; set; } = new VisitTimeSelectionModalPageModel();

    public VisitTimeSelectionPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var visit = Locator.Current.GetService<IVisitService>().CurrentVisit;
        ViewModel.Init(visit);
        pnlVisit.BindingContext = visit;
    }

    private async void cmdDone_Clicked(object sender, EventArgs e)
    {
        await Locator.Current.GetService<Services.Routing.IRoutingService>().GoBack();
    }
}
