/*
 * Content view whose whole layout comes from its XAML markup.
 */
namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitDetailLoadingView : ContentView
{
    public VisitDetailLoadingView()
    {
        InitializeComponent();
    }
}
