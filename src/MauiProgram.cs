/*
 * Builds the MAUI app with App as its root. It registers the Telerik controls, the Community
 * Toolkit and maps, and adds the OpenSans font under the alias OpenSansRegular.
 */
using CommunityToolkit.Maui;
using Telerik.Maui.Controls.Compatibility;

namespace IxnoTo.EltaNix
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseTelerik()
                .UseMauiCommunityToolkit()
                .UseMauiMaps()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                });

            return builder.Build();
        }
    }
}
