using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

// The program's persistent settings: string values under one registry key of the program,
// held in memory between Load and Save. Ints are stored as their text.
internal sealed class SettingsStore
{
    public static string RegistryPath = @"Software\Ubiquity\RuntimeCE";
    private static readonly object syncRoot = new object();
    private static SettingsStore instance;
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();
    private readonly List<string> removed = new List<string>();

    public static SettingsStore GetInstance()
    {
        lock (syncRoot)
        {
            if (instance == null)
            {
                instance = new SettingsStore();
                instance.Load();
            }
            return instance;
        }
    }

    public void Load()
    {
        lock (values)
        {
            values.Clear();
            removed.Clear();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath, false))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    object value = key.GetValue(name);
                    if (value != null)
                    {
                        values[name] = value.ToString();
                    }
                }
            }
        }
    }

    public void LoadAll()
    {
        Load();
        Directory.CreateDirectory(GetDataDirectory());
    }

    public void Save()
    {
        lock (values)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                foreach (string name in removed)
                {
                    key.DeleteValue(name, false);
                }
                removed.Clear();
                foreach (KeyValuePair<string, string> pair in values)
                {
                    key.SetValue(pair.Key, pair.Value);
                }
            }
        }
    }

    public string GetStringSetting(string name, string defaultValue)
    {
        lock (values)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }
    }

    public int GetIntSetting(string name, int defaultValue)
    {
        int value;
        return int.TryParse(GetStringSetting(name, null), out value) ? value : defaultValue;
    }

    // A null value removes the setting.
    public void SetString(string name, string value)
    {
        lock (values)
        {
            if (value == null)
            {
                values.Remove(name);
                removed.Add(name);
                return;
            }
            values[name] = value;
            removed.Remove(name);
        }
    }

    public void SetStringSetting(string name, string value)
    {
        SetString(name, value);
    }

    // The folder of the program's own data, beside the settings key's name.
    public string GetDataDirectory()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UbiquityRuntimeCE");
    }

    public string GetVersion()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        return version.ToString();
    }
}
