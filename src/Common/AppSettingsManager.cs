using Newtonsoft.Json.Linq;
using System.Reflection;
using IxnoTo.EltaNix.Common.Utilities;

namespace IxnoTo.EltaNix.Common;

/// <summary>
/// Handles the AppSettings JSON object and parses out the settings.
/// </summary>
public class AppSettingsManager
{
    /// <summary>
    /// Singleton instance object
    /// </summary>
    private static AppSettingsManager _instance;

    /// <summary>
    /// Parsed JSON object of the appsettings.json file
    /// </summary>
    private JObject _secrets;

    /// <summary>
    /// The project's default namespace
    /// </summary>
    private const string Namespace = "EltaNix";

    /// <summary>
    /// The file name it is looking for
    /// </summary>
    private const string FileName = "appsettings.json";

    /// <summary>
    /// An instance of the AppSettingsManager class to allow access to appsettings to all places in the program
    /// </summary>
    public static AppSettingsManager Settings
    {
        get
        {
            // Created on first access; every later access returns that same instance.
            if (_instance == null)
            {
                _instance = new AppSettingsManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Allows access to individual sections of the JSON file using colons between section names in the string instead of
    /// brackets. E.g. Settings["GoogleMaps:Key"]. This will not throw an exception if the requested element is not found, instead it'll return an empty string
    /// </summary>
    public string this[string name]
    {
        get
        {
            try
            {
                // "GoogleMaps:Key" splits into "GoogleMaps" and "Key", and each part indexes one
                // level deeper into the JSON.
                var parts = name.Split(':');
                var section = _secrets[parts[0]];

                for (int i = 1; i < parts.Length; i++)
                {
                    section = section[parts[i]];
                }

                return section.ToString();
            } catch (Exception)
            {
                // A missing section, a null name or settings that never loaded all end up here, so
                // callers get an empty string instead of an exception.
                return string.Empty;
            }
        }
    }

    private AppSettingsManager()
    {
        try
        {
            Assembly assembly = typeof(AppSettingsManager).GetTypeInfo().Assembly;
            var resourceName = "";
            // Resource names carry a namespace prefix, so only the suffix is matched, and the
            // first match wins.
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                if (resource.EndsWith(FileName))
                {
                    resourceName = resource;
                    break;
                }
            }

            using (var reader = new System.IO.StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                var json = reader.ReadToEnd();
                _secrets = JObject.Parse(json);
            }
        }
        catch (Exception ex)
        {
            // Any failure to find, open or parse the file is reported here and leaves _secrets
            // null, so every lookup then returns an empty string.
            ExceptionHandler.TrackError(ex);
        }
    }
}
