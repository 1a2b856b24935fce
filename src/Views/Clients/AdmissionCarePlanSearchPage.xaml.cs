/*
 * Shows the care plan search for the client admission held by the cache service. The view model is
 * re-initialized from that admission each time the page appears, so a changed selection is picked
 * up.
 */
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.ViewModels.Clients;
using Splat;

namespace IxnoTo.EltaNix.Views.Clients;

public partial class AdmissionCarePlanSearchPage : ContentPage
{
    internal AdmissionCarePlanSearchViewModel ViewModel { get; set; } = new AdmissionCarePlanSearchViewModel();

    public AdmissionCarePlanSearchPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.Init(Locator.Current.GetService<ICacheService>().SelectedClientAdmission);
    }
}
