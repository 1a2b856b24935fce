/*
 * Gives the confirmation view its own view model as binding context and passes Cancel and OK
 * button clicks to that model's Cancel and Ok methods.
 */
using IxnoTo.EltaNix.ViewModels.Common;

namespace IxnoTo.EltaNix.Views.Common;

public partial class ConfirmationView : ContentView
{
    public ConfirmationView()
    {
        InitializeComponent();

        BindingContext = new ConfirmationViewModel();
    }

    private void CancelButton_Clicked(object sender, EventArgs e)
    {
        // If the binding context has been replaced by another type, the cast yields null and the
        // click does nothing.
        var vm = BindingContext as ConfirmationViewModel;
        vm?.Cancel();
    }
    private void OkButton_Clicked(object sender, EventArgs e)
    {
        var vm = BindingContext as ConfirmationViewModel;
        vm?.Ok();
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {

    }
}
