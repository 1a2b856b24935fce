// Stand-in for MAUI's pages, Application and Shell. Shell keeps real routes: ShellContent items reached with
// "//" or "///", routes registered with Routing.RegisterRoute pushed relatively, "..", query strings and
// parameter dictionaries applied through [QueryProperty] to the page and to its BindingContext, a navigation
// stack, and OnAppearing/OnDisappearing as pages come and go. Alerts print one line.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    public class Page : VisualElement
    {
        /// <summary>What the user answers to an alert with two buttons (accept unless a test says otherwise).</summary>
        public static bool AlertAnswer { get; set; } = true;

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Device.Show("alert", $"{title}: {message} [{cancel}]");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns at once with AlertAnswer instead of waiting for a tap, unlike MAUI, which
        /// completes only when the user picks a button.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Device.Show("alert", $"{title}: {message} [{accept}|{cancel}] -> {(AlertAnswer ? accept : cancel)}");
            return Task.FromResult(AlertAnswer);
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
        }

        public void SendAppearing() => OnAppearing();

        public void SendDisappearing()
        {
            OnDisappearing();
            // The event arguments are empty here; in MAUI they carry the destination page and
            // navigation type.
            OnNavigatedFrom(new NavigatedFromEventArgs());
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    public class ContentPage : Page
    {
        private View _Content;

        public View Content
        {
            get => _Content;
            set => SetChild(ref _Content, value);
        }
    }

    public class Application : Element, IApplication
    {
        private Page _MainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        /// <summary>
        /// With no user choice this stub answers Light, unlike MAUI, which reports the system's
        /// theme.
        /// </summary>
        public AppTheme RequestedTheme => UserAppTheme == AppTheme.Unspecified ? AppTheme.Light : UserAppTheme;
        public AppTheme UserAppTheme { get; set; }

        public Page MainPage
        {
            get => _MainPage;
            set => SetChild(ref _MainPage, value);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }

    public static class Routing
    {
        private static readonly Dictionary<string, Type> _Routes = new Dictionary<string, Type>();

        public static void RegisterRoute(string route, Type type)
        {
            lock (_Routes)
            {
                _Routes[route] = type;
            }
        }

        internal static Type Find(string route)
        {
            lock (_Routes)
            {
                return _Routes.TryGetValue(route, out var type) ? type : null;
            }
        }
    }

    public sealed class ShellNavigationState
    {
        public ShellNavigationState(string location) => Location = location;

        public string Location { get; }

        public static implicit operator ShellNavigationState(string uri) => new ShellNavigationState(uri);

        public override string ToString() => Location;
    }

    public class BaseShellItem : NavigableElement
    {
        public string Title { get; set; }
        public string Route { get; set; }
        public ImageSource Icon { get; set; }
        public bool FlyoutItemIsVisible { get; set; } = true;
        public bool IsVisible { get; set; } = true;
    }

    public class ShellContent : BaseShellItem
    {
        private Page _Page;

        public DataTemplate ContentTemplate { get; set; }

        /// <summary>The page, made once from the template, as MAUI does.</summary>
        internal Page GetOrCreatePage()
        {
            if (_Page == null)
            {
                _Page = (Page)ContentTemplate.CreateContent();
                Adopt(_Page);
            }
            return _Page;
        }
    }

    public class ShellItem : BaseShellItem
    {
        public ShellItem()
        {
            Items = new ElementCollection<BaseShellItem>(this);
        }

        public IList<BaseShellItem> Items { get; }

        public static implicit operator ShellItem(ShellContent content) => new ShellItem { Items = { content }, Route = content.Route, Title = content.Title, FlyoutItemIsVisible = content.FlyoutItemIsVisible };

        public static implicit operator ShellItem(MenuItem menuItem) => new MenuShellItem(menuItem);

        internal IEnumerable<ShellContent> Contents => Items.SelectMany(i => i switch
        {
            ShellContent c => new[] { c },
            ShellItem s => s.Contents,
            _ => Enumerable.Empty<ShellContent>()
        });
    }

    public class FlyoutItem : ShellItem
    {
    }

    public sealed class MenuShellItem : ShellItem
    {
        internal MenuShellItem(MenuItem menuItem)
        {
            MenuItem = menuItem;
            Title = menuItem.Text;
            Adopt(menuItem);
        }

        public MenuItem MenuItem { get; }
    }

    public class Shell : Page
    {
        private readonly object _Lock = new object();
        private readonly List<Page> _Stack = new List<Page>();
        private readonly ShellNavigation _Navigation;

        public Shell()
        {
            Items = new ElementCollection<ShellItem>(this);
            _Navigation = new ShellNavigation(this);
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }

        public override INavigation Navigation => _Navigation;

        public ShellContent CurrentContent { get; private set; }

        public Page CurrentPage
        {
            get
            {
                lock (_Lock)
                {
                    return _Stack.Count > 0 ? _Stack[^1] : null;
                }
            }
        }

        /// <summary>Where the shell is: the root route, then each pushed route.</summary>
        public ShellNavigationState CurrentState { get; private set; } = new ShellNavigationState("");

        private readonly List<string> _Routes = new List<string>();

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, null);

        /// <summary>
        /// Navigation finishes before the task is returned, unlike MAUI, which completes it after
        /// the page transition; failures come back as a faulted task.
        /// </summary>
        public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters)
        {
            try
            {
                Navigate(state.Location, parameters);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        /// <summary>The window opens: the shell shows its first item, as on a device.</summary>
        protected override void OnAppearing()
        {
            if (CurrentPage == null)
            {
                var first = Items.SelectMany(i => i.Contents).FirstOrDefault();
                if (first != null)
                {
                    Navigate("//" + first.Route, null);
                }
            }
        }

        /// <summary>The device's back button: the page may keep it, else the top page is popped.</summary>
        protected override bool OnBackButtonPressed()
        {
            var page = CurrentPage;
            if (page == null || page.SendBackButtonPressed())
            {
                return true;
            }
            lock (_Lock)
            {
                if (_Stack.Count < 2)
                {
                    return false;
                }
            }
            Navigate("..", null);
            return true;
        }

        private ShellContent FindContent(string route) => Items.SelectMany(i => i.Contents).FirstOrDefault(c => c.Route == route);

        private void Navigate(string location, IDictionary<string, object> parameters)
        {
            var path = location ?? string.Empty;
            var query = new Dictionary<string, object>();
            var mark = path.IndexOf('?');
            if (mark >= 0)
            {
                foreach (var pair in path[(mark + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(eq < 0 ? pair : pair[..eq]);
                    query[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));
                }
                path = path[..mark];
            }
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    query[p.Key] = p.Value;
                }
            }

            Page before;
            Page after;
            var left = new List<Page>();
            lock (_Lock)
            {
                before = _Stack.Count > 0 ? _Stack[^1] : null;
                var rooted = path.StartsWith("//");
                var segments = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < segments.Length; i++)
                {
                    var segment = segments[i];
                    if (segment == "..")
                    {
                        if (_Stack.Count > 1)
                        {
                            left.Add(_Stack[^1]);
                            _Stack.RemoveAt(_Stack.Count - 1);
                            _Routes.RemoveAt(_Routes.Count - 1);
                        }
                        continue;
                    }
                    var registered = rooted && i == 0 ? null : Routing.Find(segment);
                    if (registered != null && FindContent(segment) != null)
                    {
                        throw new ArgumentException($"Ambiguous routes matched for: {location}", nameof(location));
                    }
                    if (registered != null)
                    {
                        _Stack.Add((Page)Activator.CreateInstance(registered));
                        _Routes.Add(segment);
                        continue;
                    }
                    var content = FindContent(segment)
                        ?? throw new ArgumentException($"unable to figure out route for: {location}", nameof(location));
                    left.AddRange(_Stack);
                    _Stack.Clear();
                    _Routes.Clear();
                    _Stack.Add(content.GetOrCreatePage());
                    _Routes.Add(segment);
                    CurrentContent = content;
                }
                after = _Stack.Count > 0 ? _Stack[^1] : null;
                CurrentState = new ShellNavigationState("//" + string.Join("/", _Routes));
                foreach (var page in _Stack)
                {
                    left.Remove(page);
                    if (page.Parent == null)
                    {
                        Adopt(page);
                    }
                }
            }

            if (after != null && query.Count > 0)
            {
                ApplyQuery(after, query);
                if (after.BindingContext != null && after.BindingContext != after)
                {
                    ApplyQuery(after.BindingContext, query);
                }
            }
            if (!ReferenceEquals(before, after))
            {
                before?.SendDisappearing();
                foreach (var page in left.Where(p => p.Parent == this))
                {
                    Release(page);
                }
                after?.SendAppearing();
            }
        }

        private static void ApplyQuery(object target, IDictionary<string, object> query)
        {
            var type = target.GetType();
            foreach (var attribute in type.GetCustomAttributes<QueryPropertyAttribute>(true))
            {
                if (!query.TryGetValue(attribute.QueryId, out var value))
                {
                    continue;
                }
                var property = type.GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                property?.SetValue(target, ValueConverter.To(value, property.PropertyType));
            }
            (target as IQueryAttributable)?.ApplyQueryAttributes(query);
        }

        private sealed class ShellNavigation : INavigation
        {
            private readonly Shell _Shell;

            public ShellNavigation(Shell shell) => _Shell = shell;

            public Task<Page> PopAsync() => Pop();
            public Task<Page> PopAsync(bool animated) => Pop();
            /// <summary>
            /// Modal pops take the top of the one shell stack, since this stub keeps no separate
            /// modal stack as MAUI does; the animated flag is ignored.
            /// </summary>
            public Task<Page> PopModalAsync() => Pop();
            public Task<Page> PopModalAsync(bool animated) => Pop();

            private Task<Page> Pop()
            {
                var top = _Shell.CurrentPage;
                _Shell.Navigate("..", null);
                return Task.FromResult(top);
            }
        }
    }
}
