// Stand-in for the Microsoft.Maui core types (Thickness, Font, Keyboard, IView, ...), Microsoft.Maui.Dispatching
// (timers really tick on a thread-pool timer; dispatching runs on the calling thread, the stand-in's main thread)
// and Microsoft.Maui.Hosting (the builder that MauiProgram configures).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public interface IView
    {
        void InvalidateMeasure();
    }

    public interface ITextInput
    {
        string Text { get; set; }
    }

    public interface IApplication
    {
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) => Radius = uniformRadius;
        public double Radius { get; }
    }

    public enum FontWeight { Regular = 400, Bold = 700 }

    public enum FontSlant { Default, Italic, Oblique }

    public struct Font
    {
        public string Family { get; private set; }
        public double Size { get; private set; }

        /// <summary>
        /// This stub drops the weight, slant and scaling arguments, whereas the MAUI Font keeps
        /// them.
        /// </summary>
        public static Font OfSize(string name, double size, FontWeight weight = FontWeight.Regular, FontSlant fontSlant = FontSlant.Default, bool enableScaling = true)
            => new Font { Family = name, Size = size };
    }

    public class Keyboard
    {
        private readonly string _Name;
        private Keyboard(string name) => _Name = name;
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public override string ToString() => _Name;
    }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
    }

    public class Dispatcher : IDispatcher
    {
        private static readonly Dispatcher _Main = new Dispatcher();

        /// <summary>
        /// Every thread gets the same instance here, while MAUI gives null on a thread that has no
        /// dispatcher.
        /// </summary>
        public static IDispatcher GetForCurrentThread() => _Main;

        public bool IsDispatchRequired => false;

        /// <summary>
        /// The action runs at once on the calling thread, where MAUI queues it to the dispatcher's
        /// thread.
        /// </summary>
        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            // The delayed action runs on a thread-pool thread, not on the dispatcher's thread as
            // in MAUI.
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>Calls back every interval until the callback answers false.</summary>
        public static void StartTimer(this IDispatcher dispatcher, TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var running = 0;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref running, 1) == 1)
                {
                    return;
                }
                bool again;
                try
                {
                    again = callback();
                }
                catch
                {
                    // An exception from the callback is swallowed here and stops the timer, unlike
                    // MAUI, which does not catch it.
                    again = false;
                }
                if (!again)
                {
                    timer.Dispose();
                }
                Interlocked.Exchange(ref running, 0);
            }, null, interval, interval);
        }
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiApp
    {
        internal MauiApp(IServiceProvider services) => Services = services;

        public IServiceProvider Services { get; }

        public static MauiAppBuilder CreateBuilder() => new MauiAppBuilder();
    }

    public sealed class MauiAppBuilder
    {
        private class FontCollection : IFontCollection
        {
            public readonly Dictionary<string, string> Fonts = new Dictionary<string, string>();

            public IFontCollection AddFont(string filename, string alias = null)
            {
                Fonts[alias ?? filename] = filename;
                return this;
            }
        }

        private readonly FontCollection _Fonts = new FontCollection();

        internal MauiAppBuilder()
        {
            Services.AddSingleton<IFontCollection>(_Fonts);
        }

        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate)
        {
            configureDelegate(_Fonts);
            return this;
        }

        public MauiApp Build() => new MauiApp(Services.BuildServiceProvider());
    }
}
