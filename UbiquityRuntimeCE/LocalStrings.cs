/*
 * Holds a resource manager bound to this assembly, created on first use, and a culture value that
 * callers set and read. The culture is only stored here and is never passed to the manager.
 */
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// ローカライズされた文字列のリソースを提供します。
/// </summary>
[DebuggerNonUserCode]
internal sealed class LocalStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        // Created on the first call and reused afterwards. resourceCulture stays null until
        // SetCulture runs.
        if (object.ReferenceEquals(resourceManager, null))
        {
            ResourceManager manager = new ResourceManager(StringResources.GetResourceString(-1190939340), typeof(LocalStrings).Assembly);
            resourceManager = manager;
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }
}
