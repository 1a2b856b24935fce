/*
 * Page bound to its own EnableBiometricAuthenticationViewModel, made with the page; clicking Save
 * asks that view model to Update.
 */
using IxnoTo.EltaNix.ViewModels.Security;

namespace IxnoTo.EltaNix.Views.Security;

public partial class EnableBiometricAuthenticationPage : ContentPage
{
    internal EnableBiometricAuthenticationViewModel ViewModel { get; set; } = new EnableBiometricAuthenticationViewModel();

    public EnableBiometricAuthenticationPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }

    private void cmdSave_Clicked(object sender, EventArgs e)
    {
        ViewModel.Update();
    }
}
