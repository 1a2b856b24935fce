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
            // The app's awaits continue on the thread pool, as they do here on the phone's stand-in (a caller such
            // as a test runner may have a synchronization context of its own).
            SynchronizationContext.SetSynchronizationContext(null);
            if (dataDirectory != null)
            {
                // In this stub FileSystem.AppDataDirectory can be set, whereas in MAUI it is
                // read-only and given by the platform.
                Microsoft.Maui.Storage.FileSystem.AppDataDirectory = dataDirectory;
            }
            ListenToHttp();
            // Device.Shown is an event of this stub only; MAUI's Device class has no such event.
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
            // The application and activity are built and started by hand here, whereas on Android
            // the system creates them and calls their protected OnCreate.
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
            SynchronizationContext.SetSynchronizationContext(null);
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
                        return Show();
                    case "go":
                        Shell.GoToAsync(arg1).GetAwaiter().GetResult();
                        break;
                    case "back":
                        Shell.SendBackButtonPressed();
                        break;
                    case "set":
                        Set(Contexts().FirstOrDefault(c => c is not Page && Has(c, arg1.Split('.')[0].Split('[')[0])) ?? ViewModel, arg1, rest);
                        break;
                    case "tap":
                        Tap(arg1, rest);
                        break;
                    case "draw":
                        var pad = Descendants(Shell.CurrentPage).OfType<CommunityToolkit.Maui.Views.DrawingView>().FirstOrDefault(d => d.StyleId == arg1 || arg1 == null)
                            ?? (CommunityToolkit.Maui.Views.DrawingView)Shell.CurrentPage.GetType().GetField(arg1, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(Shell.CurrentPage)
                            ?? throw new ArgumentException($"no drawing pad named {arg1}");
                        pad.Draw(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                            .Select(p => new Microsoft.Maui.Graphics.PointF(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture))));
                        break;
                    case "gps":
                        // In this stub Geolocation.Current takes a fixed Location, or null for no
                        // reading; MAUI's Geolocation instead exposes an IGeolocation through
                        // Default that reads the device.
                        Geolocation.Current = arg1 == "off" ? null
                            : new Location(double.Parse(arg1, CultureInfo.InvariantCulture), double.Parse(rest, CultureInfo.InvariantCulture)) { Accuracy = 5 };
                        break;
                    case "biometric":
                        CrossFingerprint.Current = new DeviceFingerprint { IsAvailable = arg1 == "on", Accepts = arg1 == "on" };
                        break;
                    case "sleep":
                        // OnPause and OnResume are called directly here, whereas on Android they
                        // are protected and the system calls them when the app leaves or returns
                        // to the foreground.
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
                return $"ok: {Shell.CurrentState}";
            }
            catch (Exception ex)
            {
                Settle();
                return $"error: {(ex is TargetInvocationException tie ? tie.InnerException : ex).Message}";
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

        /// <summary>The objects the user reaches on the screen: the page's view model, those of the views shown over or in
        /// the page (pop-ups, note editors), and the shell's menu.</summary>
        private static List<object> Contexts()
        {
            var page = Shell.CurrentPage;
            var contexts = new List<object>();
            void Add(object context)
            {
                if (context != null && !contexts.Contains(context))
                {
                    contexts.Add(context);
                }
            }
            var shown = Descendants(page).Where(e => e is ContentView && Usable(e)).Select(e => e.BindingContext).Where(c => c != null && c != page?.BindingContext).ToList();
            bool IsOpen(object c) => (bool?)c.GetType().GetProperty("IsOpen")?.GetValue(c) == true;
            foreach (var overlay in shown.Where(IsOpen))
            {
                Add(overlay);
            }
            Add(page?.BindingContext);
            Add(page);
            foreach (var context in shown)
            {
                Add(context);
            }
            Add(Shell.BindingContext);
            return contexts;
        }

        /// <summary>Taps a command (of the page's view model, a view shown on it or the shell's menu), an event handler of
        /// the page or of a view on it, or the control with that AutomationId.</summary>
        public static void Tap(string name, string argument)
        {
            var page = Shell.CurrentPage;
            foreach (var target in Contexts())
            {
                object command;
                try
                {
                    command = Resolve(target, name);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                if (command is ICommand c)
                {
                    var controls = Descendants(page).Where(e => Bound(e) == c).ToList();
                    if (controls.Count > 0 && !controls.Any(Usable))
                    {
                        throw new InvalidOperationException($"the control for {name} is disabled or hidden");
                    }
                    var parameter = argument != null && argument.StartsWith("#")
                        ? ParameterOf(controls.Where(Usable).ElementAt(int.Parse(argument[1..])))
                        : argument == null ? null : Convert(argument, CommandParameterType(c));
                    if (c.CanExecute(parameter))
                    {
                        c.Execute(parameter);
                    }
                    return;
                }
            }
            foreach (var view in new Element[] { page }.Concat(Descendants(page).Where(e => e is ContentView && Usable(e))))
            {
                var handler = view.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (handler != null && handler.GetParameters().Length == 2)
                {
                    Invoke(view, handler, argument);
                    return;
                }
            }
            var toolbarItem = page?.ToolbarItems.FirstOrDefault(t => t.Text == name);
            if (toolbarItem != null)
            {
                toolbarItem.SendClicked();
                return;
            }
            var control = Descendants(page).FirstOrDefault(e => (e.AutomationId == name || (e as ImageButton)?.Source?.ToString() == name) && Usable(e))
                ?? throw new ArgumentException($"no command, handler or control named {name}");
            switch (control)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    break;
                case Telerik.Maui.Controls.RadCheckBox checkBox:
                    checkBox.IsChecked = !(checkBox.IsChecked ?? false);
                    break;
                case View tapped:
                    tapped.SendTapped();
                    break;
            }
        }

        private static ICommand Bound(Element element) => element switch
        {
            Button b => b.Command,
            ImageButton i => i.Command,
            TapGestureRecognizer t => t.Command,
            _ => null
        };

        private static object ParameterOf(Element element) => element switch
        {
            Button b => b.CommandParameter,
            ImageButton i => i.CommandParameter,
            TapGestureRecognizer t => t.CommandParameter,
            _ => null
        };

        private static void Invoke(Element view, MethodInfo handler, string argument)
        {
            var argsType = handler.GetParameters()[1].ParameterType;
            var sender = SenderOf(view, handler);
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
            handler.Invoke(view, new[] { sender ?? view, args });
        }

        /// <summary>The element of the view whose event the handler is wired to.</summary>
        private static object SenderOf(Element view, MethodInfo handler)
        {
            foreach (var field in view.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var element = field.GetValue(view);
                if (element == null || element == view)
                {
                    continue;
                }
                for (var type = element.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var eventField in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    {
                        if (eventField.GetValue(element) is Delegate d && d.GetInvocationList().Any(i => i.Method == handler && i.Target == view))
                        {
                            return element;
                        }
                    }
                }
            }
            return null;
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
            var context = target;
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                target = Get(target, parts[i]);
            }
            var property = target.GetType().GetProperty(parts[^1], BindingFlags.Public | BindingFlags.Instance)
                ?? throw new ArgumentException($"no property {parts[^1]} on {target.GetType().Name}");
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType);
            var viewModelValue = value != null && !converter.CanConvertFrom(typeof(string)) && property.PropertyType != typeof(object);
            property.SetValue(target, value == null || value == "null" ? null : value == "\"\"" ? "" : viewModelValue ? Resolve(context, value) : Convert(value, property.PropertyType));
        }

        private static bool Has(object target, string property) => target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance) != null;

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
            foreach (var overlay in Contexts().Where(c => c != context && c != Shell.BindingContext && (bool?)c.GetType().GetProperty("IsOpen")?.GetValue(c) == true))
            {
                sb.AppendLine($"shown over the page: {overlay.GetType().Name}");
                Describe(sb, overlay, "  ", 0);
            }
            foreach (var field in page?.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(Entry) && f.Name.Contains("Password")) ?? [])
            {
                sb.AppendLine($"password entry {field.Name}: IsPassword = {((Entry)field.GetValue(page)).IsPassword}");
            }
            if (page?.ToolbarItems.Count > 0)
            {
                sb.AppendLine($"toolbar: {string.Join(", ", page.ToolbarItems.Select(t => t.Text))}");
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
