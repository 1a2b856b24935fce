// The phone's stand-in: starts the app the way the MAUI Android platform does (MainApplication, then
// MainActivity: MauiProgram.CreateMauiApp(), the App, its MainPage, OnStart) and carries out the user's
// commands: show, go, back, set, tap, gps, biometric, sleep, resume, wait. After each command it waits
// until the app's background work (threads, HTTP requests, syncs) has settled.
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Android.Runtime;
using IxnoTo.EltaNix;
using IxnoTo.EltaNix.Common;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Plugin.Fingerprint;

namespace Host
{
    public class Phone
    {
        private static int _HttpInFlight;
        private static bool _Listening;
        private static int _Baseline;
        private MainActivity _Activity;

        public static Shell Shell => Shell.Current;

        public static object ViewModel => Shell?.CurrentPage?.BindingContext;

        /// <summary>Starts the app; a data folder may be given (a test's temporary one).</summary>
        public void Start(string dataDirectory = null)
        {
            if (dataDirectory != null)
            {
                Microsoft.Maui.Storage.FileSystem.AppDataDirectory = dataDirectory;
            }
            ListenToHttp();
            Microsoft.Maui.Device.Shown += text =>
            {
                lock (Lines)
                {
                    Lines.Add(text);
                }
            };
            _Baseline = int.MaxValue;
            for (int i = 0; i < 10; i++)
            {
                _Baseline = Math.Min(_Baseline, Busy());
                Thread.Sleep(20);
            }
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            _Activity = new MainActivity();
            _Activity.OnCreate(null);
            Settle();
        }

        /// <summary>Every line the phone has shown (alerts, snackbars, launches, notifications), in order.</summary>
        public List<string> Lines { get; } = new List<string>();

        /// <summary>Carries out one command line and returns its result.</summary>
        public string Run(string line)
        {
            var output = new StringBuilder();
            try
            {
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                var command = parts[0].ToLowerInvariant();
                var arg1 = parts.Length > 1 ? parts[1] : null;
                var rest = parts.Length > 2 ? parts[2] : null;
                switch (command)
                {
                    case "show":
                        Settle();
                        return output + Show();
                    case "go":
                        Shell.GoToAsync(arg1).GetAwaiter().GetResult();
                        break;
                    case "back":
                        Shell.SendBackButtonPressed();
                        break;
                    case "set":
                        Set(ViewModel, arg1, rest);
                        break;
                    case "tap":
                        Tap(arg1, rest);
                        break;
                    case "gps":
                        Geolocation.Current = arg1 == "off" ? null
                            : new Location(double.Parse(arg1, CultureInfo.InvariantCulture), double.Parse(rest, CultureInfo.InvariantCulture)) { Accuracy = 5 };
                        break;
                    case "biometric":
                        CrossFingerprint.Current = new DeviceFingerprint { IsAvailable = arg1 == "on", Accepts = arg1 == "on" };
                        break;
                    case "sleep":
                        _Activity.OnPause();
                        break;
                    case "resume":
                        _Activity.OnResume();
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg1, CultureInfo.InvariantCulture)));
                        break;
                    default:
                        return $"unknown command: {command}";
                }
                Settle();
                return output.Append($"ok: {Shell.CurrentState}").ToString();
            }
            catch (Exception ex)
            {
                Settle();
                return output.Append($"error: {(ex is TargetInvocationException tie ? tie.InnerException : ex).Message}").ToString();
            }
        }

        /// <summary>Waits until no thread is working, no request is out and no sync runs, for a moment.</summary>
        public static void Settle(int timeoutSeconds = 60)
        {
            var watch = Stopwatch.StartNew();
            var quiet = 0;
            Thread.Sleep(50);
            while (quiet < 4 && watch.Elapsed.TotalSeconds < timeoutSeconds)
            {
                var busy = Busy() > _Baseline || ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref _HttpInFlight) > 0 || Definitions.IsSyncing;
                quiet = busy ? 0 : quiet + 1;
                Thread.Sleep(50);
            }
        }

        private static int Busy()
        {
            ThreadPool.GetAvailableThreads(out var available, out _);
            ThreadPool.GetMaxThreads(out var max, out _);
            return max - available;
        }

        private static void ListenToHttp()
        {
            if (_Listening)
            {
                return;
            }
            _Listening = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        {
                            Interlocked.Increment(ref _HttpInFlight);
                        }
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Decrement(ref _HttpInFlight);
                        }
                    }));
                }
            }));
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _OnNext;
            public Observer(Action<T> onNext) => _OnNext = onNext;
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value) => _OnNext(value);
        }

        /// <summary>Taps a command of the page's view model (or of the shell's menu), or an event handler of the page.</summary>
        public static void Tap(string name, string argument)
        {
            var page = Shell.CurrentPage;
            foreach (var target in new[] { page?.BindingContext, Shell.BindingContext })
            {
                var property = target?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (property?.GetValue(target) is ICommand command)
                {
                    var controls = Descendants(page).Where(e => (e as Button)?.Command == command || (e as ImageButton)?.Command == command || (e as TapGestureRecognizer)?.Command == command).ToList();
                    if (controls.Count > 0 && !controls.Any(Usable))
                    {
                        throw new InvalidOperationException($"the control for {name} is disabled or hidden");
                    }
                    var parameter = argument == null ? null : Convert(argument, CommandParameterType(command));
                    if (command.CanExecute(parameter))
                    {
                        command.Execute(parameter);
                    }
                    return;
                }
            }
            var handler = page?.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?? throw new ArgumentException($"no command or handler named {name}");
            var argsType = handler.GetParameters().Length > 1 ? handler.GetParameters()[1].ParameterType : typeof(EventArgs);
            var sender = SenderOf(page, handler);
            if (sender is ListView list && argument != null)
            {
                list.SelectedItem = list.ItemsSource?.Cast<object>().ElementAt(int.Parse(argument));
                return;
            }
            if (sender is SelectableItemsView items && argument != null)
            {
                items.SelectedItem = items.ItemsSource?.Cast<object>().ElementAt(int.Parse(argument));
                return;
            }
            object args = argsType == typeof(EventArgs) ? EventArgs.Empty
                : argsType == typeof(TextChangedEventArgs) ? new TextChangedEventArgs(null, argument)
                : argsType == typeof(TappedEventArgs) ? new TappedEventArgs(argument)
                : Activator.CreateInstance(argsType, true);
            handler.Invoke(page, new[] { sender ?? page, args });
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            element == null ? Enumerable.Empty<Element>() : element.LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>A control the user can reach: enabled, and shown with everything around it.</summary>
        private static bool Usable(Element element)
        {
            if (element is VisualElement v && !v.IsEnabled)
            {
                return false;
            }
            for (var e = element; e != null && e is not Page; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The element of the page whose event the handler is wired to.</summary>
        private static object SenderOf(Page page, MethodInfo handler)
        {
            foreach (var field in page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var element = field.GetValue(page);
                if (element == null || element == page)
                {
                    continue;
                }
                for (var type = element.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var eventField in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    {
                        if (eventField.GetValue(element) is Delegate d && d.GetInvocationList().Any(i => i.Method == handler && i.Target == page))
                        {
                            return element;
                        }
                    }
                }
            }
            return null;
        }

        private static Type CommandParameterType(ICommand command)
        {
            for (var type = command.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType)
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return typeof(string);
        }

        private static object Convert(string value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object))
            {
                return value;
            }
            return System.ComponentModel.TypeDescriptor.GetConverter(target).ConvertFromInvariantString(value);
        }

        /// <summary>Sets a property of the page's view model; a dotted path reaches into it, [n] into a list.</summary>
        public static void Set(object target, string path, string value)
        {
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                target = Get(target, parts[i]);
            }
            var property = target.GetType().GetProperty(parts[^1], BindingFlags.Public | BindingFlags.Instance)
                ?? throw new ArgumentException($"no property {parts[^1]} on {target.GetType().Name}");
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);
            var viewModelValue = value != null && !converter.CanConvertFrom(typeof(string)) && property.PropertyType != typeof(object);
            property.SetValue(target, value == null || value == "null" ? null : value == "\"\"" ? "" : viewModelValue ? Resolve(ViewModel, value) : Convert(value, property.PropertyType));
        }

        /// <summary>An object of the view model named by a path, e.g. AssignmentTypes[0].</summary>
        private static object Resolve(object target, string path)
        {
            foreach (var part in path.Split('.'))
            {
                target = Get(target, part);
            }
            return target;
        }

        private static object Get(object target, string part)
        {
            var index = -1;
            var bracket = part.IndexOf('[');
            if (bracket >= 0)
            {
                index = int.Parse(part[(bracket + 1)..part.IndexOf(']')]);
                part = part[..bracket];
            }
            var value = target.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance)?.GetValue(target)
                ?? throw new ArgumentException($"no value at {part}");
            return index >= 0 ? ((IEnumerable)value).Cast<object>().ElementAt(index) : value;
        }

        /// <summary>The current route, page and its view model's public properties.</summary>
        public static string Show()
        {
            var page = Shell?.CurrentPage;
            var sb = new StringBuilder();
            sb.AppendLine($"route: {Shell?.CurrentState}");
            sb.AppendLine($"page: {page?.GetType().Name}");
            var context = page?.BindingContext;
            if (context != null)
            {
                sb.AppendLine($"view model: {context.GetType().Name}");
                Describe(sb, context, "  ", 0);
            }
            return sb.ToString().TrimEnd();
        }

        private static void Describe(StringBuilder sb, object target, string indent, int depth)
        {
            foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.Name))
            {
                object value;
                try
                {
                    value = property.GetValue(target);
                }
                catch
                {
                    continue;
                }
                if (value is ICommand)
                {
                    sb.AppendLine($"{indent}{property.Name}: command");
                }
                else if (IsScalar(value))
                {
                    sb.AppendLine($"{indent}{property.Name} = {Format(value)}");
                }
                else if (depth < 1 && value is IEnumerable list)
                {
                    var items = list.Cast<object>().ToList();
                    sb.AppendLine($"{indent}{property.Name}: {items.Count} item(s)");
                    for (int i = 0; i < items.Count; i++)
                    {
                        sb.AppendLine($"{indent}  [{i}] {Line(items[i])}");
                    }
                }
                else if (depth < 1 && value.GetType().Namespace?.StartsWith("IxnoTo") == true && !value.GetType().Name.EndsWith("Service"))
                {
                    sb.AppendLine($"{indent}{property.Name}:");
                    Describe(sb, value, indent + "  ", depth + 1);
                }
            }
        }

        private static string Line(object item)
        {
            if (IsScalar(item))
            {
                return Format(item);
            }
            var values = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p =>
                {
                    try
                    {
                        var v = p.GetValue(item);
                        return IsScalar(v) && v != null && !(v is string s && s.Length == 0) ? $"{p.Name}={Format(v)}" : null;
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(v => v != null);
            return string.Join("; ", values);
        }

        private static bool IsScalar(object value) => value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum
            || value is decimal || value is DateTime || value is DateTimeOffset || value is TimeSpan || value is Guid;

        private static string Format(object value) => value switch
        {
            null => "null",
            string s => s,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }
}
