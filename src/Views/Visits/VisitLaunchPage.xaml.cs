/*
 * Code-behind for a page that calls its view model's Redirect method every time the page is shown.
 */
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;
public partial class VisitLaunchPage : ContentPage
{
    #region Properties

    /// <summary>
    /// Each page instance creates its own view model, which stays in use unless something reassigns
    /// this property.
    /// </summary>
    internal VisitLaunchViewModel ViewModel { get; set; } = new VisitLaunchViewModel();

    #endregion

    #region Constructor / Destructor

    public VisitLaunchPage()
    {
        InitializeComponent();
    }

    #endregion

    #region Methods

    protected override void
    OnAppearing() => ViewModel.Redirect();

    protected override void
    OnDisappearing()
    {
        base.OnDisappearing();
    }

    #endregion
}
