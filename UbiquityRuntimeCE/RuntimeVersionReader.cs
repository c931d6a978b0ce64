internal static class RuntimeVersionReader
{
    /// <summary>
    /// The cached runtime version.
    /// Can be null.
    /// </summary>
    private static System.Version cachedVersion;

    /// <summary>
    /// True if we have attempted to determine the runtime version
    /// at least once.
    /// 
    /// Just to prevent excess exceptions.
    /// </summary>
    private static bool versionChecked;

    /// <summary>
    /// Gets the runtime version number as a string.
    /// 
    /// Returns null if the version information is not available.
    /// </summary>
    public static string ReadRawVersion()
    {
        // Use reflection to get information about .NET CF version
        System.Type getVersionClass =
            System.Type.GetType(StringResources.GetResourceString(- 1190928479));

        // No version info was found
        if (getVersionClass == null)
            return null;

        System.Reflection.MethodInfo getVersionMethod =
            getVersionClass.GetMethod(StringResources.GetResourceString(- 1190928462),
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Static);

        // Could not find the version method
        if (getVersionMethod == null)
            return null;

        // Get version string and return it
        var versionResult = getVersionMethod.Invoke(null, null);

        return versionResult.ToString();
    }


    /// <summary>
    /// Returns the version of the currently running .NET Compact Framework.
    /// Can be null if runtime not loaded.
    /// </summary>
    public static System.Version GetVersion()
    {
        // Already attempted once?
        if (versionChecked)
            return cachedVersion;

        // We have attempted to find the version once
        versionChecked = true;

        // Find version string or die trying
        if (ReadRawVersion() == null)
            return null;

        System.Version mvnVersion;

        try
        {
            string mvnVersionStr = ReadRawVersion();

            // This will extract e.g. "1.0.4177.0" from the version string 
            // "1.0.4177.0 date etc".
            string[] versionParts = mvnVersionStr.Split(
                new char[] { ' ' }
            );

            cachedVersion = new System.Version(versionParts[0]);

            mvnVersion = cachedVersion;
        }
        catch (System.Exception)
        {
            // Any exception while parsing the number is ignored and
            // "empty" version number is returned.
            mvnVersion = cachedVersion = new System.Version(0, 0, 1);
        }

        return mvnVersion;
    }
}
