// Stand-in for the device's network filter driver (ndisapi.dll): it records the adapters bound to it and
// the filter records it is given, and answers from them. It reports the driver version the code expects
// of a working driver (2.0.6.0).
using System;
using System.Collections.Generic;

internal static class DriverNative
{
    public struct DriverInfo
    {
        public int Major;
        public int Minor;
        public int Build;
        public int Revision;
    }

    // One filter record in the driver.
    public struct TrackHandle
    {
        public int Id;
        public ConnectionFilter Filter;
    }

    // A filter and its answer, installed together; Dispose removes both.
    public struct TrackPair : IDisposable
    {
        public TrackHandle First;
        public TrackHandle Second;

        public TrackPair(ref TrackHandle first, ref TrackHandle second)
        {
            First = first;
            Second = second;
        }

        public void Dispose()
        {
            lock (records)
            {
                records.Remove(First.Id);
                records.Remove(Second.Id);
            }
        }
    }

    private static bool opened;
    private static readonly Dictionary<string, List<string>> bindings = new Dictionary<string, List<string>>();
    internal static readonly Dictionary<int, ConnectionFilter> records = new Dictionary<int, ConnectionFilter>();
    private static readonly List<string> loaded = new List<string>();
    private static int nextRecord = 1;

    public static bool OpenDriver()
    {
        lock (loaded)
        {
            opened = loaded.Count > 0;
            return opened;
        }
    }

    public static void CloseDriver()
    {
        opened = false;
    }

    public static bool GetDriverInfo(ref DriverInfo info)
    {
        if (!opened)
        {
            return false;
        }
        info.Major = 2;
        info.Minor = 0;
        info.Build = 6;
        info.Revision = 0;
        return true;
    }

    public static void LoadDrivers(int count, string[] names)
    {
        lock (loaded)
        {
            for (int i = 0; i < count && i < names.Length; i++)
            {
                if (!loaded.Contains(names[i])) loaded.Add(names[i]);
            }
        }
    }

    public static bool ActivateDriver(string name)
    {
        lock (loaded)
        {
            return loaded.Count > 0;
        }
    }

    // layer 1 is the adapter's own protocol stack, layer 2 the filter driver named.
    public static bool BindAdapter(int layer, string adapterName, string driver = null)
    {
        lock (bindings)
        {
            string key = layer + ":" + (driver ?? string.Empty);
            if (!bindings.ContainsKey(key)) bindings[key] = new List<string>();
            if (!bindings[key].Contains(adapterName)) bindings[key].Add(adapterName);
            return true;
        }
    }

    public static bool UnbindAdapter(int layer, string adapterName, string driver = null)
    {
        lock (bindings)
        {
            List<string> list;
            return bindings.TryGetValue(layer + ":" + (driver ?? string.Empty), out list) && list.Remove(adapterName);
        }
    }

    public static bool IsBound(int layer, string adapterName, string driver)
    {
        lock (bindings)
        {
            List<string> list;
            return bindings.TryGetValue(layer + ":" + (driver ?? string.Empty), out list) && list.Contains(adapterName);
        }
    }

    internal static TrackHandle AddRecord(ConnectionFilter filter)
    {
        lock (records)
        {
            TrackHandle handle = new TrackHandle();
            handle.Id = nextRecord++;
            handle.Filter = filter;
            records[handle.Id] = filter;
            return handle;
        }
    }
}

internal static class PacketParser
{
    public enum AddressScope : int { Any = 0, Local = 1, Remote = 2 }
    public enum IpProtocol : int { Any = 0, Tcp = 6, Udp = 17 }
}

// What a filter record matches: one ConnectionFilter.
internal sealed class ProfileMatcher
{
    public ConnectionFilter Filter;

    public ProfileMatcher(ConnectionFilter filter)
    {
        Filter = filter;
    }
}

// Builds the driver's filter records.
internal sealed class RecordBuilder : IDisposable
{
    public DriverNative.TrackHandle BuildRecord(ProfileMatcher matcher)
    {
        return DriverNative.AddRecord(matcher.Filter);
    }

    public void Dispose()
    {
    }
}
