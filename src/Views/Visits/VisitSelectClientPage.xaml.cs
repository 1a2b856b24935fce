/*
 * Lets the user pick a client for a visit. Init is awaited on each appearance from an async void
 * handler, so an exception from it is not seen by the caller of OnAppearing. Leaving the page
 * stops the view model's timer.
 */
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitSelectClientPage : ContentPage
{
    internal VisitSelectClientViewModel ViewModel { get; set; } = new VisitSelectClientViewModel();

    public VisitSelectClientPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ViewModel.Init();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.StopTimer();
    }
}
