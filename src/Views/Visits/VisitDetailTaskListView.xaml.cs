/*
 * Stacks, for each task code on the model, a padded grid holding a task item view and then a
 * spacer border, and shows the stack in vwTaskListView. A small view model formats a visit task's
 * score count.
 */
using System.Diagnostics.CodeAnalysis;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels;
using IxnoTo.EltaNix.ViewModels.Visits;
using Telerik.Maui.Controls;
namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitDetailTaskListView : ContentView
{
	public event EventHandler<KeyboardShownEventArgs> KeyboardShown;

	public VisitDetailTaskListView()
	{
		InitializeComponent();
	}

	public void Initialize(IVisitDetailViewModel model)
	{
		VerticalStackLayout tasks = new VerticalStackLayout()
		{
			VerticalOptions = LayoutOptions.Fill,
			HorizontalOptions = LayoutOptions.Fill
		};
		var spacerBorderStyle = ViewHelpers.GetStyle("spacerBorder");
		// A null TaskCodes list adds nothing, leaving an empty stack as content.
		model.TaskCodes?.ForEach(
			tc =>
			{
				Grid taskCodeGridView = new Grid { Padding = new Thickness(0, 5, 10, 20) };
				taskCodeGridView.Add(new VisitDetailTaskItemView(tc, model));
				tasks.Add(taskCodeGridView);

				//COrE-4891-Add space between each task
				tasks.Add(new RadBorder { Style = spacerBorderStyle, MinimumHeightRequest = 10 });
			});
		vwTaskListView.Content = tasks;
	}
}

public class ScoreLabelVM : BaseViewModel
{
	private VisitTask _VisitTask;

	public ScoreLabelVM(VisitTask visitTask)
	{
		_VisitTask = visitTask;
	}

	public void Refresh()
	{
		// A null property name tells bindings that every property changed, so ScoreCountLabel is
		// re-read.
		OnPropertyChanged(null);
	}

	public string ScoreCountLabel
	{
		// One score gives "1 score", three give "3 scores", and a null Scores list gives
		// "Unscored".
		get { return _VisitTask.Scores?.Count switch
						{
							1 => "1 score",
							null or <= 0 => "Unscored",
							_ => $"{_VisitTask.Scores.Count} scores"
						};
			}
	}
}
