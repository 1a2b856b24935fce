/*
 * Builds the visit's group client list in code: for each client, in start-time then name order,
 * one grid row holds an edit button, the client's details and a selection checkbox, with alternate
 * rows shaded. An "Add Client" button is added below the grid when some group clients are not part
 * of this visit. Initialize must be called with the view model before anything is shown, because
 * it sets the binding context and creates all the content. Each checkbox change then makes the
 * view model recompute task codes on a background thread.
 */
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;
using Microsoft.Maui.Controls.Shapes;
using Telerik.Maui.Controls;
using Thickness = Microsoft.Maui.Thickness;

namespace IxnoTo.EltaNix.Views.Visits;

/// <summary>
/// A view that displays group client tasks list
/// </summary>
public partial class VisitGroupClientListView : ContentView
{
    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public VisitGroupClientListView()
    {
        InitializeComponent();
    }

    #endregion

    #region Functions

    /// <summary>
    /// Initializes the page using all our usual techniques - BindingContext, eventual populating, etc.
    /// </summary>
    public void Initialize(VisitDetailViewModel model)
    {
        // Set first because the checkbox handler reads BindingContext and does nothing while it is
        // null.
        BindingContext = model;
        Visit visit = model.CurrentVisit;
        // Margin, style and stripe brush are looked up once and shared by every row.
        Thickness checkboxMargin = new(0, 5, 12, 5);
        Style tasksCheckboxStyle = ViewHelpers.GetStyle("RadCheckbox");
        SolidColorBrush stripe = ViewHelpers.GetResource<SolidColorBrush>("Gray100Brush");
        int groupClientRowIndex = 0;
        RadCheckBox taskCheckbox = null!;

        // One Auto-height row per group client, so each row grows to fit its tallest cell.
        RowDefinitionCollection rowDefinitions = [];
        foreach (VisitGroupClient _ in model.CurrentVisit.GroupClients)
            rowDefinitions.Add(new RowDefinition(GridLength.Auto));

        Grid breadCrumbContainer = new()
        {
            RowDefinitions = rowDefinitions
        };
        // Column 0 holds the edit button, column 1 the details and takes the remaining width, and
        // column 2 holds the checkbox.
        breadCrumbContainer.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        breadCrumbContainer.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        breadCrumbContainer.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

        StackLayout breadCrumbPage = new();
        breadCrumbPage.Add(breadCrumbContainer);

        // A client with no scheduled start sorts by the default DateTime, so it comes before
        // clients with a start time; clients with equal start times are ordered by full name.
        foreach (VisitGroupClient groupClient in visit.GroupClients?.OrderBy(gc => gc.ScheduledStartTime.GetValueOrDefault()).ThenBy(gc => gc.GetFullName()))
        {
            // Odd indexes get a stripe: index 0 is plain, index 1 is shaded, index 2 is plain. The
            // rectangle is added before the row's controls so it draws beneath them across all
            // three columns.
            if (groupClientRowIndex % 2 == 1)
            {
                Rectangle rect = new()
                {
                    Fill = stripe,
                    StrokeThickness = 0,
                };
                breadCrumbContainer.Add(rect, 0, groupClientRowIndex);
                Grid.SetColumnSpan(rect, 3);
            }

            ImageButton button = new()
            {
                BackgroundColor = Colors.Transparent,
                MaximumHeightRequest = 30,
                MaximumWidthRequest = 30,
                Source = "pencil.png",
            };
            button.SetBinding(ImageButton.CommandProperty, new Binding(nameof(VisitDetailViewModel.EditGroupClientCommand), source: model));
            // The edit command receives the client's Id, which tells the view model which client
            // to edit.
            button.SetBinding(ImageButton.CommandParameterProperty, new Binding(nameof(VisitGroupClient.Id), source: groupClient));
            breadCrumbContainer.Add(button, 0, groupClientRowIndex);

            VerticalStackLayout detailStackLayout = new()
            {
                Margin = new(10, 8, 0, 8),
                VerticalOptions = LayoutOptions.Start,
                Spacing = 1,
            };

            detailStackLayout.Add(new Label()
            {
                Text = groupClient.GetFullName(),
                LineBreakMode = LineBreakMode.NoWrap
            });

            // Joins the formatted time with "Rm " plus the room number when one is present, giving
            // text like "<time> | Rm 12". The label is added only when the joined text is not
            // empty.
            string agencyLine = new string[]
            {
                groupClient.FormattedScheduledStartAndEndTime,
                StringExtensions.FormatIfNotNullOrEmpty(groupClient.RoomNumber, (string rn) => $"Rm {rn}"),
            }.ToSeparatedString(" | ");
            if (StringExtensions.NotNullOrEmpty(agencyLine))
            {
                detailStackLayout.Add(new Label()
                {
                    Text = agencyLine,
                    LineBreakMode = LineBreakMode.NoWrap
                });
            }

            // Unlike the single-line labels above, the care summary wraps, and it appears only
            // when the plan exists and reports a summary.
            if (groupClient.AdmissionCarePlan?.HasCareSummary ?? false)
            {
                detailStackLayout.Add(new Label()
                {
                    Text = groupClient.AdmissionCarePlan.CareSummary,
                    LineBreakMode = LineBreakMode.WordWrap
                });
            }

            breadCrumbContainer.Add(detailStackLayout, 1, groupClientRowIndex);

            taskCheckbox = new RadCheckBox
            {
                HorizontalOptions = LayoutOptions.End,
            };

            // Checkboxes are enabled or disabled together through the view model's
            // AllowTaskSelection.
            taskCheckbox.SetBinding(
                IsEnabledProperty,
                new Binding(nameof(VisitDetailViewModel.AllowTaskSelection), source: model)
            );

            // Two-way binding writes each tick back into the client's IsSelected, which the view
            // model reads when recomputing task codes.
            taskCheckbox.SetBinding(
                RadCheckBox.IsCheckedProperty,
                new Binding(nameof(VisitGroupClient.IsSelected), source: groupClient)
                {
                    Mode = BindingMode.TwoWay
                }
            );

            taskCheckbox.IsCheckedChanged += RadCheckBox_IsCheckedChanged;

            taskCheckbox.Style = tasksCheckboxStyle;
            taskCheckbox.Margin = checkboxMargin;
            breadCrumbContainer.Add(taskCheckbox, 2, groupClientRowIndex);
            groupClientRowIndex++;
        }
        // The null check treats a missing collection the same as an empty one, so no button is
        // shown in either case.
        if (visit.GroupClientsNotIncludedInThisVisit?.Any() ?? false)
        {
            breadCrumbPage.Add(
                new Button
                {
                    Text = "Add Client",
                    Style = Microsoft.Maui.Controls.Application.Current.Resources.GetStyleOrNull("primaryActionButton"),
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.Center,
                    Command = model.AddGroupClientCommand,
                });
        }
        // Replaces any earlier content, so a second call to Initialize rebuilds the list rather
        // than appending to it.
        vwGroupClientListView.Content = breadCrumbPage;
    }

    /// <summary>
    /// Runs after every checkbox change, including changes pushed in from IsSelected through the
    /// binding, and awaits TaskCodesChanged on a thread-pool thread.
    /// </summary>
    private async void RadCheckBox_IsCheckedChanged(object sender, IsCheckedChangedEventArgs e)
    {
        if (BindingContext != null)
        {
            VisitDetailViewModel vm = BindingContext as VisitDetailViewModel;

            // Run in background to ensure UI thread is unblocked and user can see their change
            await Task.Run(() =>
            {
                vm.TaskCodesChanged();
            });
        }
    }
    #endregion
}
