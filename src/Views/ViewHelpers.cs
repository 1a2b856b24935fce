namespace IxnoTo.EltaNix.Views
{
    public static class ViewHelpers
    {
        /// <summary>
        /// The application's style with the key, or null.
        /// </summary>
        public static Style GetStyle(string key)
        {
            return GetResource<Style>(key);
        }

        /// <summary>
        /// The application's resource with the key, or the default of the type.
        /// </summary>
        public static T GetResource<T>(string key)
        {
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) && value is T resource)
            {
                return resource;
            }
            return default;
        }

        /// <summary>
        /// The nearest element above this one that is of one of the types, or null.
        /// </summary>
        public static Element FindClosestParentOfType(this Element element, params Type[] types)
        {
            for (var parent = element?.Parent; parent != null; parent = parent.Parent)
            {
                if (types.Any(t => t.IsInstanceOfType(parent)))
                {
                    return parent;
                }
            }
            return null;
        }
    }
}
