using IxnoTo.EltaNix.ViewModels.Visits;
using Splat;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitDetailPage : ContentPage
{
    internal VisitDetailViewModel ViewModel { get; set; } = Locator.Current.GetService<VisitDetailViewModel>();

    public VisitDetailPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }
}
