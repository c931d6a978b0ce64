internal enum DriverState : int { Unavailable = 0, Incompatible = 1, Compatible = 2 }

// The filter service of the device, registered in the settings and started with the filter driver.
internal static class ServiceManager
{
    private static bool started;

    public static bool IsRegistered()
    {
        return SettingsStore.GetInstance().GetIntSetting("FilterServiceRegistered", 0) == 1;
    }

    public static void Register()
    {
        SettingsStore.GetInstance().SetString("FilterServiceRegistered", "1");
        SettingsStore.GetInstance().Save();
    }

    public static void Start()
    {
        started = DriverNative.ActivateDriver(StringResources.GetResourceString(-1190937840));
    }
}

// Licence names of the adapters the filter takes (settings "LicensedAdapters", separated by ';').
internal static class LicenseValidator
{
    public static System.Collections.Generic.List<string> CollectUniqueNames()
    {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        foreach (string name in SettingsStore.GetInstance().GetStringSetting("LicensedAdapters", string.Empty).Split(';'))
        {
            if (name.Length != 0 && !names.Contains(name)) names.Add(name);
        }
        return names;
    }
}
