/*
 * Looks up a resource by key and returns it as a Style, or null otherwise.
 */
using Microsoft.Maui.Controls;

namespace IxnoTo.EltaNix.Common.Utilities;

public static class AppResourcesHelper
{
    public static Style GetStyleOrNull(this ResourceDictionary d, string key)
    {
        d.TryGetValue(key, out var style);

        return style as Style;
    }
}
