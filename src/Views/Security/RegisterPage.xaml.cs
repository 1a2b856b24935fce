/*
 * Registration page code-behind that binds its markup to a new view model and moves keyboard focus
 * to the domain name field whenever the page appears.
 */
using IxnoTo.EltaNix.Security.ViewModels;
using IxnoTo.EltaNix.Common.Behaviors;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
namespace IxnoTo.EltaNix.Views.Security
{
    public partial class RegisterPage : ContentPage
    {
        private RegisterViewModel _ViewModel { get; set; } = new RegisterViewModel();
        public RegisterPage()
        {
            InitializeComponent();
            // The view model is created by the property initializer, so it already exists when
            // bound here.
            BindingContext = _ViewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtDomainName.Focus();
        }
    }
}
