/*
 * Page that builds its own view model when created and binds the loaded XAML to it.
 */
using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Views.Security;

public partial class PasswordRecoveryPage : ContentPage
{
    internal RecoverPasswordViewModel _ViewModel { get; set; } = new RecoverPasswordViewModel();

    public PasswordRecoveryPage()
	{
		InitializeComponent();

        // Runs after InitializeComponent, so the XAML bindings resolve against this view model
        // instance.
        BindingContext = _ViewModel;
    }
}
