// Stand-in for Telerik UI for .NET MAUI (a paid library): the controls the app creates or names, keeping their
// values; RadCheckBox raises IsCheckedChanged when its IsChecked changes, as the real one does.
using Microsoft.Maui.Hosting;

namespace Telerik.Maui.Controls
{
    public class IsCheckedChangedEventArgs : EventArgs
    {
        public IsCheckedChangedEventArgs(bool? oldValue, bool? newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool? OldValue { get; }
        public bool? NewValue { get; }
    }

    public class RadBorder : ContentView
    {
        public Thickness BorderThickness { get; set; }
        public Color BorderColor { get; set; }
    }

    public class RadCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(RadCheckBox), false, BindingMode.TwoWay);

        public event EventHandler<IsCheckedChangedEventArgs> IsCheckedChanged;

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        internal override void OnValueChanged(BindableProperty property, object oldValue, object newValue)
        {
            if (property == IsCheckedProperty)
            {
                IsCheckedChanged?.Invoke(this, new IsCheckedChangedEventArgs((bool?)oldValue, (bool?)newValue));
            }
        }
    }

    /// <summary>
    /// Has no tabs or items in this stub.
    /// </summary>
    public class RadTabView : View
    {
    }

    public class RadTextMaskedEntry : View
    {
        public string Mask { get; set; }
        public string Text { get; set; }
    }
}

namespace Telerik.Maui.Controls.Compatibility
{
    public static class HostingExtensions
    {
        /// <summary>
        /// Returns the builder unchanged here, whereas the Telerik extension registers the handlers
        /// for its controls.
        /// </summary>
        public static MauiAppBuilder UseTelerik(this MauiAppBuilder builder) => builder;
    }
}
