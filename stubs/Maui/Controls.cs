// Stand-in for the Microsoft.Maui.Controls views and layouts. Nothing is drawn: each control keeps its
// values, its children and its events, so that pages built in C# and by the XAML stand-in behave as on a
// device as far as the app's code can see (bindings, selection, text changes, taps, clicks).
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum StackOrientation { Vertical, Horizontal }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum SelectionMode { None, Single, Multiple }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public enum GridUnitType { Absolute, Star, Auto }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public class RowDefinition
    {
        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height) => Height = height;

        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width) => Width = width;

        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    /// <summary>A child list that makes its owner the parent of what is added.</summary>
    public class ElementCollection<T> : Collection<T>
    {
        private readonly Element _Owner;

        internal ElementCollection(Element owner) => _Owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _Owner.Adopt(item as Element);
        }

        protected override void SetItem(int index, T item)
        {
            _Owner.Release(this[index] as Element);
            base.SetItem(index, item);
            _Owner.Adopt(item as Element);
        }

        protected override void RemoveItem(int index)
        {
            _Owner.Release(this[index] as Element);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                _Owner.Release(item as Element);
            }
            base.ClearItems();
        }
    }

    internal static class CommandExtensions
    {
        /// <summary>Runs the command of a control that the user used, when the command allows it.</summary>
        public static void RunIfAllowed(this ICommand command, object parameter)
        {
            if (command?.CanExecute(parameter) ?? false)
            {
                command.Execute(parameter);
            }
        }
    }

    public class Command : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;

        /// <summary>
        /// A null execute is not rejected here and only fails with NullReferenceException when the
        /// command runs. MAUI's Command throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action execute) : this(_ => execute(), null)
        {
        }

        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute())
        {
        }

        public Command(Action<object> execute) : this(execute, null)
        {
        }

        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _CanExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _Execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// The parameter is converted to T through ValueConverter, so a string "3" becomes the int
        /// 3 for Command&lt;int&gt;. MAUI's Command&lt;T&gt; instead reports CanExecute as false
        /// and skips Execute for a parameter that is not a T.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)ValueConverter.To(o, typeof(T))))
        {
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => execute((T)ValueConverter.To(o, typeof(T))), o => canExecute((T)ValueConverter.To(o, typeof(T))))
        {
        }
    }

    public class Element : BindableObject
    {
        private readonly List<Element> _Children = new List<Element>();

        public Element Parent { get; private set; }
        public string AutomationId { get; set; }
        public string StyleId { get; set; }

        internal void Adopt(Element child)
        {
            if (child == null)
            {
                return;
            }
            child.Parent = this;
            lock (_Children)
            {
                _Children.Add(child);
            }
            child.SetInheritedBindingContext(BindingContext);
        }

        internal void Release(Element child)
        {
            if (child == null)
            {
                return;
            }
            child.Parent = null;
            lock (_Children)
            {
                _Children.Remove(child);
            }
        }

        /// <summary>Replaces a single child held in a property (Content and the like).</summary>
        internal void SetChild<T>(ref T field, T value) where T : Element
        {
            Release(field);
            field = value;
            Adopt(value);
        }

        public IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                lock (_Children)
                {
                    return _Children.ToList();
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren)
            {
                child.SetInheritedBindingContext(BindingContext);
            }
            base.OnBindingContextChanged();
        }
    }

    public class NavigableElement : Element
    {
        /// <summary>
        /// Every element here shares the navigation of Shell.Current and gets null when there is no
        /// Shell. In MAUI each element carries its own navigation proxy.
        /// </summary>
        public virtual INavigation Navigation => Shell.Current?.Navigation;
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType;

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class StyleableElement : NavigableElement
    {
        /// <summary>
        /// The style is only stored and its setters are never applied to the element. MAUI sets
        /// each setter's property when Style is assigned.
        /// </summary>
        public Style Style { get; set; }
    }

    public class VisualElement : StyleableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

        public event EventHandler SizeChanged;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool IsFocused { get; private set; }
        /// <summary>
        /// These appearance and size properties are plain properties here, not bindable ones as in
        /// MAUI, so SetBinding cannot target them.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public Brush Background { get; set; }
        public double Opacity { get; set; } = 1;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MaximumWidthRequest { get; set; } = double.PositiveInfinity;
        public double MaximumHeightRequest { get; set; } = double.PositiveInfinity;

        /// <summary>
        /// Focus always succeeds, returns true and leaves any other element's IsFocused as it was.
        /// In MAUI the platform decides, moves focus away from the previous element, and the result
        /// tells whether focus was taken.
        /// </summary>
        public bool Focus()
        {
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Raises SizeChanged on every call. MAUI only schedules a new measure and raises
        /// SizeChanged when the size really changes.
        /// </summary>
        public void InvalidateMeasure() => SizeChanged?.Invoke(this, EventArgs.Empty);
    }

    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));

        public event EventHandler<TappedEventArgs> Tapped;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter { get; set; }
        /// <summary>
        /// NumberOfTapsRequired is never read: View.SendTapped fires every tap recognizer once, so
        /// a double-tap recognizer reacts to a single tap, unlike in MAUI.
        /// </summary>
        public int NumberOfTapsRequired { get; set; } = 1;

        internal void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            Command.RunIfAllowed(CommandParameter);
        }
    }

    public class View : VisualElement, IView
    {
        public View()
        {
            GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        /// <summary>A tap on the view, as the user's finger gives it.</summary>
        public void SendTapped()
        {
            foreach (var gesture in GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                gesture.SendTapped(this);
            }
        }
    }

    public class Layout : View, IEnumerable<IView>
    {
        public Layout()
        {
            Children = new ElementCollection<IView>(this);
        }

        public IList<IView> Children { get; }
        public Thickness Padding { get; set; }

        public void Add(IView child) => Children.Add(child);

        public void Clear() => Children.Clear();

        public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StackBase : Layout
    {
        public double Spacing { get; set; }
    }

    public class StackLayout : StackBase
    {
        public StackOrientation Orientation { get; set; }
    }

    public class VerticalStackLayout : StackBase
    {
    }

    public class HorizontalStackLayout : StackBase
    {
    }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public void Add(IView view, int column = 0, int row = 0)
        {
            if (view is BindableObject bindable)
            {
                bindable.SetValue(ColumnProperty, column);
                bindable.SetValue(RowProperty, row);
            }
            Children.Add(view);
        }

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }

    public class ContentView : View
    {
        private View _Content;

        public View Content
        {
            get => _Content;
            set => SetChild(ref _Content, value);
        }

        public Thickness Padding { get; set; }
    }

    public class Border : View
    {
        private View _Content;

        public View Content
        {
            get => _Content;
            set => SetChild(ref _Content, value);
        }

        public Thickness Padding { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class ScrollView : View
    {
        private View _Content;

        public View Content
        {
            get => _Content;
            set => SetChild(ref _Content, value);
        }

        public ScrollOrientation Orientation { get; set; }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color) => Color = color;

        public Color Color { get; set; }
    }

    public class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };

        /// <summary>
        /// Every string becomes a FileImageSource, even a web address. MAUI turns an absolute
        /// non-file URI into an image source that loads from that URI.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FormattedString FormattedText { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public Thickness Padding { get; set; }
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor { get; set; }
    }

    public class FormattedString : Element
    {
        public FormattedString()
        {
            Spans = new ElementCollection<Span>(this);
        }

        public IList<Span> Spans { get; }

        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));

        public event EventHandler Clicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Color TextColor { get; set; }

        /// <summary>A click on the button, as the user's finger gives it.</summary>
        public void SendClicked()
        {
            // Clicked and the command run here even while IsEnabled is false. MAUI ignores clicks
            // on a disabled button.
            Clicked?.Invoke(this, EventArgs.Empty);
            Command.RunIfAllowed(CommandParameter);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton));

        public event EventHandler Clicked;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ImageSource Source { get; set; }

        public void SendClicked()
        {
            // As with Button, a disabled image button still raises Clicked and runs its command
            // here, unlike in MAUI.
            Clicked?.Invoke(this, EventArgs.Empty);
            Command.RunIfAllowed(CommandParameter);
        }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class InputView : View, ITextInput
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; } = int.MaxValue;

        internal override void OnValueChanged(BindableProperty property, object oldValue, object newValue)
        {
            if (property == TextProperty)
            {
                TextChanged?.Invoke(this, new TextChangedEventArgs((string)oldValue, (string)newValue));
            }
        }
    }

    public class Switch : View
    {
        /// <summary>
        /// Changing IsToggled raises no event here, while MAUI's Switch raises Toggled.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }

    public class CheckBox : View
    {
        /// <summary>
        /// Changing IsChecked raises no event here, while MAUI's CheckBox raises CheckedChanged.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry));

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }
    }

    public class Editor : InputView
    {
    }

    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }

    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public SelectionMode SelectionMode { get; set; }

        internal override void OnValueChanged(BindableProperty property, object oldValue, object newValue)
        {
            if (property == SelectedItemProperty)
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    oldValue == null ? Array.Empty<object>() : new[] { oldValue },
                    newValue == null ? Array.Empty<object>() : new[] { newValue }));
            }
        }
    }

    public class CollectionView : SelectableItemsView
    {
    }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay);

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsRefreshing { get; set; }
        public ICommand RefreshCommand { get; set; }

        internal override void OnValueChanged(BindableProperty property, object oldValue, object newValue)
        {
            if (property == SelectedItemProperty)
            {
                var index = ItemsSource?.Cast<object>().ToList().IndexOf(newValue) ?? -1;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(newValue, index));
            }
        }
    }

    public abstract class TriggerAction
    {
        internal abstract void Invoke(object sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected abstract void Invoke(T sender);

        internal override void Invoke(object sender) => Invoke((T)sender);
    }

    public class MenuItem : Element
    {
        public event EventHandler Clicked;

        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ImageSource IconImageSource { get; set; }
        public bool IsEnabled { get; set; } = true;

        /// <summary>The user picks the item.</summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command.RunIfAllowed(CommandParameter);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }

    public class DataTemplate
    {
        private readonly Func<object> _Create;

        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
        }

        public DataTemplate(Func<object> loadTemplate) => _Create = loadTemplate;

        public object CreateContent() => _Create();
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            set => _Values[key] = value;
        }

        /// <summary>
        /// Add silently overwrites an existing key, while MAUI's ResourceDictionary.Add throws
        /// ArgumentException for a key already present.
        /// </summary>
        public void Add(string key, object value) => _Values[key] = value;

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            if (_Values.TryGetValue(key, out value))
            {
                return true;
            }
            foreach (var merged in MergedDictionaries.Reverse())
            {
                if (merged.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId)
        {
            Name = name;
            QueryId = queryId;
        }

        public string Name { get; }
        public string QueryId { get; }
    }

    public interface IQueryAttributable
    {
        void ApplyQueryAttributes(IDictionary<string, object> query);
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;
        public object Parameter { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class NavigatedFromEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public class Shape : View
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}



namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>Runtime support for the code that the XAML stand-in generates.</summary>
    public static class XamlTree
    {
        /// <summary>Hangs a child element under its parent as the XAML nests it.</summary>
        public static void AddChild(object parent, object child)
        {
            switch (parent)
            {
                case View view when child is IGestureRecognizer gesture:
                    view.GestureRecognizers.Add(gesture);
                    break;
                case Layout layout when child is IView view:
                    layout.Add(view);
                    break;
                case ContentPage page when child is View view:
                    page.Content = view;
                    break;
                case ContentView contentView when child is View view:
                    contentView.Content = view;
                    break;
                case ScrollView scrollView when child is View view:
                    scrollView.Content = view;
                    break;
                case Border border when child is View view:
                    border.Content = view;
                    break;
                case Element element:
                    element.Adopt(child as Element);
                    break;
            }
        }

        /// <summary>An EventTrigger: the action runs each time the element raises the named event.</summary>
        public static void AddTrigger(object element, string eventName, TriggerAction action)
        {
            element.GetType().GetEvent(eventName).AddEventHandler(element, new EventHandler((sender, e) => action.Invoke(sender)));
        }

        /// <summary>A colour written in XAML: a name such as Firebrick, or #RGB/#ARGB hex.</summary>
        public static Color ParseColor(string value)
        {
            var named = typeof(Colors).GetField(value, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return named != null ? (Color)named.GetValue(null) : Color.FromArgb(value);
        }
    }
}
