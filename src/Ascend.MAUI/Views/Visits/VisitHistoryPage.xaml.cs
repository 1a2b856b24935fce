namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitHistoryPage : ContentPage
{
}
