/*
 * Reads and writes a few application settings through the shared SettingsStore, packing lists into
 * single semicolon-separated strings. The settings are a host list, a start-up flag, bookmarked
 * entries stored as groups of three values, and a read-only label. Each setter writes its value
 * and then calls store.Save. One lazily created instance is shared by all callers.
 */
using System;
using System.Collections.Generic;

internal sealed class SettingsManager
{
    #region singleton

    private SettingsStore store;
    private static Object syncRoot;
    /// <summary>
    /// volatile so a thread that skips the lock sees a fully constructed instance.
    /// </summary>
    private static volatile SettingsManager instance;


    static SettingsManager()
    {
        instance = null;
        syncRoot = new object();
    }

    private SettingsManager()
    {
        store = SettingsStore.GetInstance();
    }

    public static SettingsManager GetInstance()
    {

        // Double-checked lock: the outer test avoids locking once the instance exists, and the
        // inner test stops two threads that both saw null from each creating one.
        if (instance == null)
        {
            lock (syncRoot)
            {
                if (instance == null)
                    instance = new SettingsManager();
            }
        }
        return instance;
    }

    #endregion


    #region UPnP_Hosts management

    public List<string> GetStringList()
    {
        List<string> UPnP_Hosts = new List<string>();
        String tmp = store.GetStringSetting("UPnP_Hosts", String.Empty);


        // Empty pieces are dropped, so an unset value yields an empty list and "a;;b" yields two
        // hosts.
        var results = tmp.Split(';');
        foreach (var str in results)
        {
            if (!String.IsNullOrEmpty(str))
                UPnP_Hosts.Add(str);
        }

        return UPnP_Hosts;
    }

    #endregion

    #region Subscription_Start_Up

     public bool IsEnabled()
     {
        // SetEnabled writes the string "1" or "0"; only the integer 1 counts as enabled, and an
        // unset value reads as false.
        return (store.GetIntSetting("Subscription_Start_Up", 0) == 1);
     }

     public void SetEnabled(bool value)
     {
         if (value)
             store.SetStringSetting("Subscription_Start_Up", "1");
         else
            store.SetStringSetting("Subscription_Start_Up", "0"); 
         
         store.Save();
     }
    #endregion


    #region Bookmarked_Services_Management

     /// <summary>
     /// One bookmark: Key, Value and Tag receive the constructor's three arguments in order.
     /// </summary>
     public sealed class SettingEntry
     {
         public SettingEntry(string _UDN, string _ProfileID, string _ServiceID)
         {
             Key = _UDN;
             Value = _ProfileID;
             Tag = _ServiceID;
         }

         public String Key;
         public String Value;
         public String Tag;
     }

    public List<SettingEntry> GetEntries()
     {
        List<SettingEntry> Bookmarked_Services = new List<SettingEntry>();
        String serviceIdentifierString = store.GetStringSetting("Bookmarked_Services", String.Empty);


        var results = serviceIdentifierString.Split(';');
        // Any piece count not divisible by three gives an empty list rather than partial entries,
        // including the single empty piece of an unset value.
        if (results.Length % 3 == 0)
        {
            for (int i = 0; i < results.Length; i+=3)
            {
                Bookmarked_Services.Add(new SettingEntry(results[i], results[i + 1], results[i + 2]));
            }                    

        }

        return Bookmarked_Services;
     }
    #endregion


     #region Offline_Device_States
     public string GetLabel()
     {
         return store.GetStringSetting("Offline_Device_States",String.Empty);
     }

     #endregion


     #region saving

     public string SaveStringList(List<string> hosts)
     {
         String values = JoinStrings(hosts);
         store.SetStringSetting("UPnP_Hosts", values);
         store.Save();
         return (values);       
     }

     public string SaveEntries(List<SettingEntry> services)
     {
         String serviceIdentifierString = JoinEntries(services);
         store.SetStringSetting("Bookmarked_Services", serviceIdentifierString);
         store.Save();         

         return serviceIdentifierString;
     }

    /// <summary>
    /// No host may contain ';', or GetStringList would split it on reload.
    /// </summary>
    private static string JoinStrings(List<string> hosts)
     {
         String values = string.Empty;
         for (int i = 0; i < hosts.Count; i++)
         {
             values += hosts[i];
             if (i != hosts.Count - 1)
             {
                 values += ";";
             }
         }
         return values;
     }

    private static string JoinEntries(List<SettingEntry> services)
     {
         String values = string.Empty;
         for (int i = 0; i < services.Count; i++)
         {
             // Entries are joined with the same separator as their parts, so two entries give
             // "a;b;c;d;e;f", which GetEntries regroups by threes.
             values += String.Format("{0};{1};{2}",services[i].Key,services[i].Value,services[i].Tag);
             if (i != services.Count - 1)
             {
                 values += ";";
             }
         }
         return values;
     }

    #endregion
}
