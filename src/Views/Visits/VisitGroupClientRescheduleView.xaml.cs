/*
 * Loads the view's XAML, then binds the view to a new reschedule view model.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.ViewModels.Visits;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.Controls.Grid;

namespace IxnoTo.EltaNix.Views.Visits
{
	public partial class VisitGroupClientRescheduleView : ContentView
	{
		public VisitGroupClientRescheduleView()
		{
            InitializeComponent();

            // Each view creates its own view model instance as the binding source.
            BindingContext = new VisitGroupClientRescheduleViewModel();
		}
	}
}
