// Stand-in for MAUI's bindable objects and bindings: property values, binding context inherited down the
// element tree, and bindings that follow a property path on INotifyPropertyChanged sources, both ways.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        private BindableProperty(string name, Type returnType, object defaultValue, BindingMode defaultBindingMode, BindingPropertyChangedDelegate propertyChanged)
        {
            PropertyName = name;
            ReturnType = returnType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode;
            PropertyChanged = propertyChanged;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        /// <summary>
        /// declaringType is not kept, while MAUI's BindableProperty records it as DeclaringType.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
            => new BindableProperty(propertyName, returnType, defaultValue, defaultBindingMode, propertyChanged);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => new BindableProperty(propertyName, returnType, defaultValue, BindingMode.OneWay, null);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>One applied binding: listens along its path and keeps target and source in step.</summary>
    internal sealed class BindingExpression
    {
        private readonly BindableObject _Target;
        private readonly BindableProperty _Property;
        private readonly Binding _Binding;
        private readonly List<INotifyPropertyChanged> _Listening = new List<INotifyPropertyChanged>();
        private object _Leaf;
        private PropertyInfo _LeafProperty;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _Target = target;
            _Property = property;
            _Binding = binding;
        }

        public bool UsesContext => _Binding.Source == null;

        private BindingMode Mode => _Binding.Mode == BindingMode.Default ? _Property.DefaultBindingMode : _Binding.Mode;

        public void Apply()
        {
            lock (_Listening)
            {
                ApplyCore();
            }
        }

        private void ApplyCore()
        {
            DetachCore();
            var current = _Binding.Source ?? _Target.BindingContext;
            var parts = string.IsNullOrEmpty(_Binding.Path) || _Binding.Path == "." ? Array.Empty<string>() : _Binding.Path.Split('.');
            _Leaf = null;
            _LeafProperty = null;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += Source_PropertyChanged;
                    _Listening.Add(npc);
                }
                var property = current.GetType().GetProperty(parts[i], BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    current = null;
                    break;
                }
                if (i == parts.Length - 1)
                {
                    _Leaf = current;
                    _LeafProperty = property;
                }
                current = property.GetValue(current);
            }
            if (Mode != BindingMode.OneWayToSource)
            {
                var value = current;
                // A converter here replaces StringFormat, which is then skipped. MAUI runs the
                // converter first and then applies StringFormat to its result.
                if (_Binding.Converter != null)
                {
                    value = _Binding.Converter.Convert(value, _Property.ReturnType, _Binding.ConverterParameter, CultureInfo.CurrentCulture);
                }
                else if (_Binding.StringFormat != null)
                {
                    value = string.Format(_Binding.StringFormat, value);
                }
                _Target.SetValueFromBinding(_Property, ValueConverter.To(value, _Property.ReturnType));
            }
        }

        public void PushBack(object value)
        {
            if ((Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) || _LeafProperty == null || !_LeafProperty.CanWrite)
            {
                return;
            }
            if (_Binding.Converter != null)
            {
                value = _Binding.Converter.ConvertBack(value, _LeafProperty.PropertyType, _Binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            try
            {
                _LeafProperty.SetValue(_Leaf, ValueConverter.To(value, _LeafProperty.PropertyType));
            }
            catch (Exception)
            {
                // a value the source cannot take (e.g. letters in a number field) is left in the view only
            }
        }

        public void Detach()
        {
            lock (_Listening)
            {
                DetachCore();
            }
        }

        private void DetachCore()
        {
            foreach (var npc in _Listening)
            {
                npc.PropertyChanged -= Source_PropertyChanged;
            }
            _Listening.Clear();
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Mode == BindingMode.OneTime)
            {
                return;
            }
            var parts = (_Binding.Path ?? string.Empty).Split('.');
            if (string.IsNullOrEmpty(e.PropertyName) || parts.Contains(e.PropertyName))
            {
                Apply();
            }
        }
    }

    internal static class ValueConverter
    {
        public static object To(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    return Nullable.GetUnderlyingType(type) != null ? null : Activator.CreateInstance(target);
                }
                return TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, s);
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<BindableProperty, object> _Values = new Dictionary<BindableProperty, object>();
        private readonly Dictionary<BindableProperty, BindingExpression> _Bindings = new Dictionary<BindableProperty, BindingExpression>();
        private object _BindingContext;
        private bool _BindingContextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        /// <summary>
        /// This is always the current thread's dispatcher. MAUI first looks for a dispatcher
        /// through the element's handler and parents, and falls back to the current thread's only
        /// when it finds none.
        /// </summary>
        public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();

        public object BindingContext
        {
            get => _BindingContext;
            set
            {
                _BindingContextSet = value != null;
                SetBindingContext(value);
            }
        }

        internal void SetInheritedBindingContext(object context)
        {
            if (!_BindingContextSet)
            {
                SetBindingContext(context);
            }
        }

        private void SetBindingContext(object context)
        {
            if (ReferenceEquals(_BindingContext, context))
            {
                return;
            }
            _BindingContext = context;
            List<BindingExpression> bindings;
            lock (_Bindings)
            {
                bindings = _Bindings.Values.Where(b => b.UsesContext).ToList();
            }
            foreach (var binding in bindings)
            {
                binding.Apply();
            }
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public object GetValue(BindableProperty property)
        {
            lock (_Values)
            {
                return _Values.TryGetValue(property, out var value) ? value : property.DefaultValue;
            }
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, false);

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, true);

        private void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            object old;
            lock (_Values)
            {
                old = GetValue(property);
                if (Equals(old, value))
                {
                    return;
                }
                _Values[property] = value;
            }
            property.PropertyChanged?.Invoke(this, old, value);
            OnValueChanged(property, old, value);
            OnPropertyChanged(property.PropertyName);
            BindingExpression binding;
            lock (_Bindings)
            {
                _Bindings.TryGetValue(property, out binding);
            }
            // A binding stays attached after a local SetValue and only pushes two-way values back
            // to its source. MAUI's SetValue instead removes a OneWay or OneTime binding from the
            // property.
            if (!fromBinding && binding != null)
            {
                binding.PushBack(value);
            }
        }

        /// <summary>Lets a control react to one of its own properties changing (events such as TextChanged).</summary>
        internal virtual void OnValueChanged(BindableProperty property, object oldValue, object newValue)
        {
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            // Only Binding is accepted; any other BindingBase throws InvalidCastException here.
            // MAUI also applies other binding kinds, such as MultiBinding.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            BindingExpression old;
            lock (_Bindings)
            {
                _Bindings.TryGetValue(targetProperty, out old);
                _Bindings[targetProperty] = expression;
            }
            old?.Detach();
            expression.Apply();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
