/*
 * Builds the row that shows one visit task on a visit detail screen, picking a layout from the
 * task's type: a checkbox, a score label with an edit command, a numeric entry, hours and minutes
 * entries, or a narrative text box with an edit button. Each layout hands its input control to a
 * shared grid builder, which places the description, care plan notes and frequency around it.
 * Controls bind to the VisitTask and to the view model's AllowTaskSelection. Taps carry the task
 * ID inside AutomationId; handlers strip the prefix to find the task in TaskCodes, then toggle it
 * or send a NoteEditMessage. A NoteSaveMessage listener writes edited text back and saves the
 * visit.
 */
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.ViewModels.Visits;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;
using Telerik.Maui.Controls;

namespace IxnoTo.EltaNix.Views.Visits
{
    /// <summary>
    /// Builds its whole content once, in the constructor. Later changes reach the view only through
    /// the bindings set up here.
    /// </summary>
    public class VisitDetailTaskItemView : ContentView
    {
        /// <summary>
        /// The task this row displays. Bindings, AutomationIds and the save listener all key off
        /// its VisitTaskID.
        /// </summary>
        private VisitTask _VisitTask;
        /// <summary>
        /// Supplies TaskCodes for lookups by ID, AllowTaskSelection for enabling controls, and the
        /// save and change callbacks.
        /// </summary>
        private IVisitDetailViewModel _VisitDetailViewModel;

        /// <summary>
        /// Walks up the parent chain each time it is read, which happens when a note edit is
        /// requested, so the row must be attached to a page by then. A null parent result gives a
        /// null type.
        /// </summary>
        private Type HostViewType => ViewHelpers.FindClosestParentOfType(this, typeof(VisitDetailPage), typeof(VisitGroupClientPage))?.GetType();

        public VisitDetailTaskItemView(VisitTask visitTask, IVisitDetailViewModel visitDetailViewModel)
        {
            _VisitTask = visitTask;
            _VisitDetailViewModel = visitDetailViewModel;

            // Must run after both fields are assigned, because every builder reads them.
            MakeContent();
        }

        private void MakeContent()
        {
            View view;

            switch (_VisitTask.TaskType)
            {
                case AdmissionCarePlanTask.TaskTypes.Task:
                    view = MakeTaskItem();
                    break;
                case AdmissionCarePlanTask.TaskTypes.Score:
                    view = MakeScoreItem();
                    break;
                case AdmissionCarePlanTask.TaskTypes.Numeric:
                    view = MakeNumericItem();
                    break;
                case AdmissionCarePlanTask.TaskTypes.Duration:
                    view = MakeDurationItem();
                    break;
                case AdmissionCarePlanTask.TaskTypes.Narrative:
                    view = MakeNarrativeItem();
                    break;
                // Any task type not listed falls back to an empty BoxView, so the row renders
                // without an input.
                default:
                    view = new BoxView();
                    break;
            }

            Content = view;
        }

        /// <summary>
        /// Two columns: the star column on the left holds the description and optional care plan
        /// notes, and the auto-width right column holds the action control with the frequency label
        /// under it. A null actionView leaves the right column holding only the frequency label, if
        /// there is one.
        /// </summary>
        private Grid MakeTaskLabelAndAction(View actionView = null)
        {
            // Frequency is shown only for plain Task items that have a non-empty label; other
            // types never get one, even if FrequencyLabel is set.
            var hasFrequency = _VisitTask.TaskType.In(AdmissionCarePlanTask.TaskTypes.Task) && _VisitTask.FrequencyLabel.NotNullOrEmpty();
            var hasCarePlanNotes = _VisitTask.CarePlanTaskNotes.NotNullOrEmpty();

            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition()
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var leftStack = new VerticalStackLayout();
            var rightStack = new VerticalStackLayout();

            grid.Add(leftStack, 0, 0);
            grid.Add(rightStack, 1, 0);

            leftStack.Add(MakeTaskLabel());
            if (actionView != null)
            {
                rightStack.Add(actionView);
            }

            if (hasCarePlanNotes)
            {
                leftStack.Add(MakeCarePlanTaskNotesLabel());
            }

            if (hasFrequency)
            {
                rightStack.Add(MakeFrequencyLabel());
            }

            return grid;
        }

        /// <summary>
        /// The AutomationId "lblTask{ID}" is more than a test hook: the tap handler parses the ID
        /// back out of it to find the task to toggle.
        /// </summary>
        private Label MakeTaskLabel()
        {
            var task = _VisitTask;

            var label = new Label
            {
                FormattedText = new FormattedString(),
                LineBreakMode = LineBreakMode.WordWrap,
                AutomationId = $"lblTask{task.VisitTaskID}",
                VerticalOptions = LayoutOptions.Center
            };

            label.FormattedText.Spans
                .Add(new Span { Text = task.Description });

            // A required task gets a red " *" span after its description.
            if (task.IsValueRequired)
            {
                label.FormattedText.Spans.Add(new Span { Text = " *", TextColor = Colors.Red });
            }

            // Only checkbox tasks toggle when their text is tapped, so users can check the item by
            // tapping its label as well as the box.
            if (task.TaskType.In(AdmissionCarePlanTask.TaskTypes.Task))
            {
                label.GestureRecognizers.Add(TapGestureRecognizer);
            }

            return label;
        }

        private Label MakeFrequencyLabel()
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                IsEnabled = _VisitDetailViewModel.AllowTaskSelection,
                Style = darkBlueLabelStyle,
                AutomationId = $"lblFreq{_VisitTask.VisitTaskID}"
            };
            // The "lblFreq" prefix above lets the same tap handler as the description label toggle
            // the task.
            label.SetBinding(Label.TextProperty, new Binding("FrequencyLabel", BindingMode.TwoWay, source: _VisitTask));
            label.GestureRecognizers.Add(TapGestureRecognizer);

            return label;
        }

        private Label MakeCarePlanTaskNotesLabel()
            => new Label
            {
                Text = _VisitTask.CarePlanTaskNotes,
                FontAttributes = FontAttributes.Italic,
                FontSize = 12,
                Padding = new Thickness(10, 0, 5, 5),
            };

        /// <summary>
        /// These style and resource properties run a fresh lookup on every access rather than
        /// caching the result.
        /// </summary>
        private Style darkBlueLabelStyle => ViewHelpers.GetStyle("DarkBlueLabelSmall");
        private Style checkboxStyle => ViewHelpers.GetStyle("RadCheckbox");
        private Style grayRectangleStyle => ViewHelpers.GetStyle("grayRectangle");
        private Style spacerBorderStyle => ViewHelpers.GetStyle("spacerBorder");
        private Style borderNarrative => ViewHelpers.GetStyle("borderNarrative");
        private Style taskNoteLabelStyle => ViewHelpers.GetStyle("taskNoteLabelStyle");
        private SolidColorBrush grayBrush => ViewHelpers.GetResource<SolidColorBrush>("Gray050Brush");
        private Style editNoteButtonStyle => ViewHelpers.GetStyle("acceptButtonStyle");

        /// <summary>
        /// Returns a new recognizer on every read, so each label gets its own handler instance.
        /// Example: AutomationId "lblTask42" or "lblFreq42" both reduce to "42", and the first task
        /// in TaskCodes with VisitTaskID 42 has IsChecked flipped. The break stops after that first
        /// match.
        /// </summary>
        private TapGestureRecognizer TapGestureRecognizer
        {
            get
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += (object sender, TappedEventArgs e) =>
                {
                    if (sender is Label labelTapped && !string.IsNullOrWhiteSpace(labelTapped.AutomationId) && _VisitDetailViewModel.AllowTaskSelection)
                    {
                        var visitTaskIDString = labelTapped.AutomationId.Replace("lblTask", "").Replace("lblFreq", "");
                        if (!string.IsNullOrWhiteSpace(visitTaskIDString))
                        {
                            try
                            {
                                // A non-numeric remainder makes Convert.ToInt32 throw; the empty
                                // catch turns that into a tap that does nothing.
                                var visitTaskID = Convert.ToInt32(visitTaskIDString);

                                foreach (var vt in _VisitDetailViewModel.TaskCodes.Where(x => x.VisitTaskID == visitTaskID))
                                {
                                    vt.IsChecked = !vt.IsChecked;
                                    break;
                                }
                            }
                            catch { }
                        }
                    }
                };

                return gesture;
            }
        }

        /// <summary>
        /// Opens the note editor for the task named in the label's AutomationId. Unlike the toggle
        /// handler, it does not check AllowTaskSelection; the builders attach it only when
        /// selection is allowed.
        /// </summary>
        private TapGestureRecognizer TapGestureRecognizerNoteLabel
        {
            get
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += (object sender, TappedEventArgs e) =>
                {
                    if (sender is Label labelTapped && !string.IsNullOrWhiteSpace(labelTapped.AutomationId))
                    {
                        var visitTaskIDString = labelTapped.AutomationId.Replace("lblNoteContent", "");
                        if (!string.IsNullOrWhiteSpace(visitTaskIDString))
                        {
                            try
                            {
                                var visitTaskID = Convert.ToInt32(visitTaskIDString);
                                var task = _VisitDetailViewModel.TaskCodes.Find(x => x.VisitTaskID == visitTaskID);
                                if (task != null)
                                {
                                    string content = null;
                                    // Narrative tasks edit their StringValue. Every other type
                                    // edits its Notes field, which matches the field that
                                    // RegisterNoteEditListener writes back to.
                                    if (task.TaskType == AdmissionCarePlanTask.TaskTypes.Narrative)
                                    {
                                        content = task.StringValue;
                                    }
                                    else
                                    {
                                        content = task.Notes;
                                    }

                                    // FieldID carries the task ID as text. The NoteSaveMessage
                                    // reply must echo it so that the row owning this task, and
                                    // only that row, applies the saved content.
                                    WeakReferenceMessenger.Default.Send(new NoteEditMessage
                                    {
                                        Content = content,
                                        Title = task.Description,
                                        FieldID = task.VisitTaskID.ToString(),
                                        MinLength = task.MinLength,
                                        MaxLength = task.MaxLength,
                                        HostViewType = HostViewType,
                                    });
                                }
                            }
                            catch { }
                        }
                    }
                };

                return gesture;
            }
        }

        /// <summary>
        /// Same flow as the note-label tap, but it parses the "btnNote" prefix with TryParse. An
        /// unparsable ID or an unknown task sends nothing.
        /// </summary>
        private void EditNoteButton_Clicked(object sender, EventArgs e)
        {
            if (sender is Button editNoteButton && !string.IsNullOrWhiteSpace(editNoteButton.AutomationId))
            {
                var visitTaskIDString = editNoteButton.AutomationId.Replace("btnNote", "");
                int visitTaskID = 0;
                if (int.TryParse(visitTaskIDString, out visitTaskID))
                {
                    var task = _VisitDetailViewModel.TaskCodes.Find(x => x.VisitTaskID == visitTaskID);
                    if (task != null)
                    {
                        string content = null;
                        if (task.TaskType == AdmissionCarePlanTask.TaskTypes.Narrative)
                        {
                            content = task.StringValue;
                        }
                        else
                        {
                            content = task.Notes;
                        }

                        WeakReferenceMessenger.Default.Send(new NoteEditMessage
                        {
                            Content = content,
                            Title = task.Description,
                            FieldID = task.VisitTaskID.ToString(),
                            MinLength = task.MinLength,
                            MaxLength = task.MaxLength,
                            HostViewType = HostViewType,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs TaskCodesChanged on a thread-pool thread so the checkbox event returns without
        /// waiting for it. The event fires for any IsChecked change on the box, including changes
        /// that arrive through its two-way binding.
        /// </summary>
        private async void RadCheckBox_IsCheckedChanged(object sender, IsCheckedChangedEventArgs e)
        {
            var vm = _VisitDetailViewModel;
            await Task.Run(() =>
            {
                vm.TaskCodesChanged();
            });
        }

        /// <summary>
        /// Two numeric entries bound two-way to Hours and then Minutes, in that order, placed side
        /// by side. Read-only is set once from AllowTaskSelection rather than bound.
        /// </summary>
        private View MakeDurationItem()
        {
            var columnLabelStack = new HorizontalStackLayout();

            var entry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.End
            };
            entry.SetBinding(Entry.TextProperty, new Binding("Hours", BindingMode.TwoWay, source: _VisitTask));

            entry.IsReadOnly = !_VisitDetailViewModel.AllowTaskSelection;
            columnLabelStack.Add(entry);

            // The variable is reused for the second entry. The first entry is already in the
            // stack, so it is kept.
            entry = new Entry
            {
                Keyboard = Keyboard.Numeric
            };
            entry.SetBinding(Entry.TextProperty, new Binding("Minutes", BindingMode.TwoWay, source: _VisitTask));
            entry.IsReadOnly = !_VisitDetailViewModel.AllowTaskSelection;
            columnLabelStack.Add(entry);

            return MakeTaskLabelAndAction(columnLabelStack);
        }

        private View MakeNarrativeItem()
        {
            Button editButton = null;
            // Without selection rights no button is created, and null is passed on, so the right
            // column shows nothing for this task.
            if (_VisitDetailViewModel.AllowTaskSelection)
            {
                editButton = new Button
                {
                    Text = "Edit Note",
                    AutomationId = $"btnNote{_VisitTask.VisitTaskID}",
                    Style = editNoteButtonStyle
                };
                // Visibility is also bound, so the button hides if AllowTaskSelection later turns
                // false.
                editButton.SetBinding(Button.IsVisibleProperty,
                    new Binding("AllowTaskSelection", BindingMode.Default, source: _VisitDetailViewModel));
                editButton.Clicked += EditNoteButton_Clicked;
            }

            var stack = new VerticalStackLayout();
            stack.Add(MakeTaskLabelAndAction(editButton));

            var borderText = new RadBorder
            {
                Padding = 2,
                BorderThickness = 1,
                Style = borderNarrative,
            };
            var labelContent = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumHeightRequest = 100,
            };
            // The text box only displays StringValue. Edits go through the note editor and come
            // back via the save listener.
            labelContent.SetBinding(Label.TextProperty, new Binding("StringValue", BindingMode.Default, source: _VisitTask));
            borderText.Content = labelContent;
            // This prefix is what TapGestureRecognizerNoteLabel strips to recover the task ID.
            labelContent.AutomationId = $"lblNoteContent{_VisitTask.VisitTaskID}";
            if (_VisitDetailViewModel.AllowTaskSelection)
            {
                labelContent.GestureRecognizers.Add(TapGestureRecognizerNoteLabel);
            }
            stack.Add(borderText);

            var incompletWarningLabel = new Label
            {
                Text = "Note is incomplete",
                TextColor = dangerColor
            };
            // Visibility follows the task's IsNarativeIncomplete flag, so the warning shows or
            // hides as the narrative changes.
            incompletWarningLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsNarativeIncomplete", BindingMode.Default, source: _VisitTask));
            stack.Add(incompletWarningLabel);

            RegisterNoteEditListener();

            return stack;
        }

        /// <summary>
        /// Registers this view with the weak-reference messenger, which does not keep the view
        /// alive. Every registered row receives every NoteSaveMessage and ignores any whose FieldID
        /// is not its own task ID. Each row registers at most once, from either the narrative or
        /// the task builder. Registering the same recipient twice for one message type throws in
        /// this messenger.
        /// </summary>
        private void RegisterNoteEditListener()
        {
            WeakReferenceMessenger.Default.Register<NoteSaveMessage>(this, (r, m) =>
            {
                var fieldID = 0;
                // Example: FieldID "42" on the row for task 42 stores Content into StringValue for
                // a narrative, or into Notes otherwise. The view model is then told of the change
                // and the visit is saved with false passed to SaveCurrentVisit.
                if (!string.IsNullOrWhiteSpace(m.FieldID) &&
                    int.TryParse(m.FieldID, out fieldID) &&
                    _VisitTask.VisitTaskID == fieldID)
                {
                    if (_VisitTask.TaskType == AdmissionCarePlanTask.TaskTypes.Narrative)
                    {
                        _VisitTask.StringValue = m.Content;
                    }
                    else
                    {
                        _VisitTask.Notes = m.Content;
                    }
                    _VisitDetailViewModel.ContentChanged();
                    _VisitDetailViewModel.SaveCurrentVisit(false);
                }
            });
        }

        private Color dangerColor => ViewHelpers.GetResource<Color>("Danger");

        private View MakeNumericItem()
        {
            var entry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.End
            };
            // The value is stored as text in StringValue through a two-way binding. The numeric
            // keyboard is only a hint to the input method.
            entry.SetBinding(Entry.TextProperty, new Binding("StringValue", BindingMode.TwoWay, source: _VisitTask));
            entry.SetBinding(Entry.IsEnabledProperty,
                    new Binding("AllowTaskSelection", BindingMode.Default, source: _VisitDetailViewModel));

            return MakeTaskLabelAndAction(entry);
        }

        /// <summary>
        /// ScoreLabelVM wraps the task to supply the ScoreCountLabel text shown here.
        /// </summary>
        private View MakeScoreItem()
        {
            var scoreLabelVM = new ScoreLabelVM(_VisitTask);

            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, new Binding("ScoreCountLabel", BindingMode.Default, source: scoreLabelVM));

            // Both the label tap and the pencil button pass this same tuple of visit, task and
            // label view model to the edit command.
            var param = (_VisitDetailViewModel.Visit, _VisitTask, scoreLabelVM);
            label.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = (_VisitDetailViewModel as VisitDetailViewModel)?.EditScoreTaskCommand,
                CommandParameter = param
            });

            var leftStack = new HorizontalStackLayout
            {
                { label },
                new ImageButton
                {
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Colors.Transparent,
                    MaximumHeightRequest = 30,
                    MaximumWidthRequest = 30,
                    Source = "pencil.png",
                    Margin = new Thickness(8, 0, 0, 0),
                    Command = (_VisitDetailViewModel as VisitDetailViewModel)?.EditScoreTaskCommand,
                    CommandParameter = param
                }
            };

            leftStack.VerticalOptions = LayoutOptions.Start;
            leftStack.HorizontalOptions = LayoutOptions.End;

            var container = MakeTaskLabelAndAction(leftStack);

            return container;
        }

        private View MakeTaskItem()
        {
            var checkbox = new RadCheckBox
            {
                HorizontalOptions = LayoutOptions.End,
                Style = checkboxStyle,
            };
            // Enabled state is bound, and IsChecked is two-way, so label-tap toggles on the task
            // show up in the box.
            checkbox.SetBinding(RadCheckBox.IsEnabledProperty,
                    new Binding("AllowTaskSelection", BindingMode.Default, source: _VisitDetailViewModel));
            checkbox.SetBinding(RadCheckBox.IsCheckedProperty,
                    new Binding("IsChecked", BindingMode.TwoWay, source: _VisitTask));
            checkbox.IsCheckedChanged += RadCheckBox_IsCheckedChanged;

            var stack = new VerticalStackLayout();
            stack.Add(MakeTaskLabelAndAction(checkbox));

            // The notes section appears only when the care plan's TaskNoteRequirement is set to
            // something other than NotAvailable. A missing care plan counts as NotAvailable.
            if ((_VisitDetailViewModel.AdmissionCarePlan?.TaskNoteRequirement ?? TaskNoteRequirementOptions.NotAvailable) != TaskNoteRequirementOptions.NotAvailable)
            {
                // Copies the care plan's requirement onto the task before the
                // NoteRequiredLabelText span below is bound to the task.
                _VisitTask.TaskNoteRequirement = _VisitDetailViewModel.AdmissionCarePlan?.TaskNoteRequirement ?? TaskNoteRequirementOptions.NotAvailable;

                var noteLabelGroup = new Label
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Style = taskNoteLabelStyle,
                    FormattedText = new FormattedString()
                };
                noteLabelGroup.FormattedText.Spans.Add(new Span { Text = "Notes" });
                var requiredSpan = new Span { TextColor = Colors.Red };
                requiredSpan.SetBinding(Span.TextProperty, new Binding("NoteRequiredLabelText", BindingMode.Default, source: _VisitTask));
                noteLabelGroup.FormattedText.Spans.Add(requiredSpan);

                // The header and the notes text share one AutomationId, so tapping either opens
                // the editor for the same task.
                noteLabelGroup.AutomationId = $"lblNoteContent{_VisitTask.VisitTaskID}";
                if (_VisitDetailViewModel.AllowTaskSelection)
                {
                    noteLabelGroup.GestureRecognizers.Add(TapGestureRecognizerNoteLabel);
                }
                stack.Add(noteLabelGroup);

                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    MinimumHeightRequest = 20,
                    Margin = new Thickness(12, 0, 0, 0),
                };
                label.SetBinding(Label.TextProperty, new Binding("Notes", BindingMode.Default, source: _VisitTask));
                label.AutomationId = $"lblNoteContent{_VisitTask.VisitTaskID}";
                if (_VisitDetailViewModel.AllowTaskSelection)
                {
                    label.GestureRecognizers.Add(TapGestureRecognizerNoteLabel);
                }
                stack.Add(label);
                // Needed so that notes saved in the editor are written back to this task's Notes
                // and the visit is saved.
                RegisterNoteEditListener();
            }

            return stack;
        }
    }
}
