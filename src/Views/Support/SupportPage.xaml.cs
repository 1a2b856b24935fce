/*
 * Shows support details, giving the page a new SupportViewModel each time it appears, so no view
 * model state carries over.
 */
using IxnoTo.EltaNix.ViewModels;

namespace IxnoTo.EltaNix.Views.Support;

public partial class SupportPage : ContentPage
{
    public SupportPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        BindingContext = new SupportViewModel();
    }
}
