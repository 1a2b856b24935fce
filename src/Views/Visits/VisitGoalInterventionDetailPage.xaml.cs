/*
 * Displays one goal-and-intervention record passed in as a Shell navigation query parameter;
 * assigning that parameter makes the record the page's binding context.
 */
using IxnoTo.EltaNix.Models.Clients;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace IxnoTo.EltaNix.Views.Visits;



[QueryProperty(nameof(GoalAndIntervention), nameof(GoalAndIntervention))]
public partial class VisitGoalInterventionDetailPage : ContentPage
{
	public VisitGoalInterventionDetailPage()
	{
		InitializeComponent();
	}
    private GoalAndIntervention _GoalAndIntervention;
    public Models.Clients.GoalAndIntervention GoalAndIntervention { get {
            return _GoalAndIntervention;
        } set
		{
			_GoalAndIntervention = value;
			// The XAML bindings read from this record, so each newly passed record replaces what
			// the page shows.
			BindingContext = _GoalAndIntervention;
		} }
}
