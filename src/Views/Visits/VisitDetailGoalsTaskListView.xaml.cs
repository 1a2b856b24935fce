/*
 * Builds the visit's goal and task list in code rather than markup. It produces one bordered card
 * per goal, and each card lists that goal's interventions with an info button and the visit's
 * matching task codes beneath each one. Initialize has to be called after construction, and each
 * call replaces Content. The companion view model supplies each info button's command, which
 * navigates to the intervention detail page carrying the goal and intervention together.
 */
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels;
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitDetailGoalsTaskListView : ContentView
{
    /// <summary>
    /// A single instance serves every info button, since each command captures its own goal and
    /// intervention rather than storing state here.
    /// </summary>
    private VisitDetailGoalsTaskListViewModel _VM = new VisitDetailGoalsTaskListViewModel();

    public VisitDetailGoalsTaskListView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Requires model.CurrentVisit to be non-null. A null Goals, Interventions or TaskCodes list
    /// simply adds nothing at that level. Calling this again discards the previously built views.
    /// </summary>
    public void Initialize(VisitDetailViewModel model)
    {
        // The 90-unit bottom margin leaves space beneath the last goal card.
        VerticalStackLayout stack = new VerticalStackLayout() { Margin = new Thickness(0, 0, 0, 90) };

        model.CurrentVisit.Goals?.ForEach(g =>
        {
            Border goalBorder = new Border()
            {
                Style = ViewHelpers.GetStyle("light-theme-border"),
                Margin = 2,
                Padding = 5
            };

            VerticalStackLayout interventionsBox = new VerticalStackLayout()
            {
                Padding = new Thickness(0, 0, 5, 0)
            };

            VerticalStackLayout goalFrame = new VerticalStackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text = g.Description,
                        FontAttributes = FontAttributes.Bold,
                        Padding = new Thickness(0,0,0,8)
                    },
                    interventionsBox
                }
            };

            g.Interventions?.ForEach(i =>
            {
                // A fixed 28-wide icon column sits beside a star column for the text. It matches
                // the task box's 28 left padding, so tasks line up under the intervention
                // description.
                Grid interventionHeader = new Grid()
                {
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition(){ Height = GridLength.Auto },
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition(){ Width = 28 },
                        new ColumnDefinition(){ Width = GridLength.Star }
                    }
                };
                
                interventionHeader.Add(
                    new ImageButton()
                    {
                        WidthRequest = 20,
                        HeightRequest = 20,
                        Source = "info48.png",
                        Command = _VM.MakeShowDetailCommand(g, i),
                        VerticalOptions = LayoutOptions.Start
                    }, 0, 0);
                interventionHeader.Add(new Label()
                        {
                            Text = i.Description,
                            FontAttributes = FontAttributes.Bold
                        }, 1, 0);

                // The header is added before its task box, so each intervention's tasks appear
                // directly below it.
                interventionsBox.Add(interventionHeader);

                VerticalStackLayout taskBox = new VerticalStackLayout() { Padding = new Thickness(28, 8, 0, 0) };

                interventionsBox.Add(taskBox);

                // look for task codes that map to this intervention and build those things out
                // Pulling item source from current visit, so when visit is saved service side, progress is updated/synced

                model.CurrentVisit.TaskCodes?
                        .Where(t => t.AdmissionCarePlanInterventionUID == i.AdmissionCarePlanInterventionUID)
                        .ToList().ForEach(t =>
                        {
                            // Each task code whose intervention UID matches gets its own item
                            // view. If no codes match, the task box stays empty.
                            taskBox.Add(new VisitDetailTaskItemView(t, model));
                        });
            });

            goalBorder.Content = goalFrame;

            stack.Add(goalBorder);
        });

        Content = stack;
    }

    public event EventHandler<KeyboardShownEventArgs> KeyboardShown;
}

public class VisitDetailGoalsTaskListViewModel : BaseViewModel
{
    /// <summary>
    /// Each call creates a new command bound to one goal/intervention pair. Running it routes by
    /// name and passes both objects under a single parameter key.
    /// </summary>
    public Microsoft.Maui.Controls.Command MakeShowDetailCommand(AdmissionCarePlanGoal goal, AdmissionCarePlanIntervention intervention)
    {
        return new Microsoft.Maui.Controls.Command(async () =>
        {
            await RoutingService.NavigateTo("VisitGoalInterventionDetailPage", new Dictionary<string, object>()
                                                                                {
                                                                                    { "GoalAndIntervention", new GoalAndIntervention(goal, intervention) }
                                                                                });
        });
    }
}
