// Stand-in for MAUI's app start: the builder extensions that MauiProgram calls, and the Android entry classes
// (MauiApplication, MauiAppCompatActivity) that the platform code derives from. The host starts the app
// through MauiApplication as the Android platform does.
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<IApplication, TApp>();
            return builder;
        }

        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
        }

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>The process starts: build the app and create its Application.</summary>
        public virtual void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    /// <summary>The activity that shows the app's window, and tells the app when it goes to sleep and comes back.</summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        private static Controls.Application App => (Controls.Application)MauiApplication.Current.Application;

        public virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            ApplicationModel.Platform.CurrentActivity = this;
            App.MainPage?.SendAppearing();
            App.SendStart();
        }

        public virtual void OnPause() => App.SendSleep();

        public virtual void OnResume() => App.SendResume();
    }
}
