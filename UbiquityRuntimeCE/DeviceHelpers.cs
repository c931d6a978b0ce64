using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

// Small network helpers of the runtime.
internal static class NetUtil
{
    private static readonly int startTicks = Environment.TickCount;

    public static int GetTickCount() { return Environment.TickCount; }
    public static int GetStartTicks() { return startTicks; }

    public static bool BytesEqual(byte[] first, byte[] second)
    {
        return new SupportClient.ByteArrayComparer().Equals(first, second);
    }

    public static bool IsValidString(string text)
    {
        return !string.IsNullOrEmpty(text) && text.Trim().Length != 0;
    }

    public static bool IsIPAddress(string text)
    {
        return IpAddressTools.IsValidIpv4(text);
    }

    public static bool IsValidAddress(string text)
    {
        return IsValidString(text) && IsIPAddress(text.Trim());
    }

    public static uint AddressToUInt32(IPAddress address)
    {
        byte[] bytes = address.GetAddressBytes();
        return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
    }

    public static uint ParseAddress(string text)
    {
        return AddressToUInt32(IPAddress.Parse(text));
    }

    public static bool IsSameNetwork(string first, string firstMask, string second, string secondMask)
    {
        return (ParseAddress(first) & ParseAddress(firstMask)) == (ParseAddress(second) & ParseAddress(secondMask));
    }

    // Whether an address is one of this machine's own networks.
    public static bool IsReachable(string address)
    {
        if (!IsValidAddress(address))
        {
            return false;
        }
        uint target = ParseAddress(address);
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
            {
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null)
                    continue;
                uint mask = AddressToUInt32(unicast.IPv4Mask);
                if ((AddressToUInt32(unicast.Address) & mask) == (target & mask))
                    return true;
            }
        }
        return false;
    }

    public static string ToLocation(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }

    // The first line of an exported CSV file: tells spreadsheet programs its separator.
    public static string GetSeparatorLine()
    {
        return "sep=" + CultureInfo.CurrentCulture.TextInfo.ListSeparator;
    }
}

internal static class DnsResolver
{
    // Through the device's DNS servers where it has them configured, else through the system resolver.
    public static IPHostEntry GetHostEntry(string host)
    {
        if (RegistryDnsResolver.GetDnsServerAddresses().Count != 0)
        {
            return new RegistryDnsResolver().ResolveHost(host);
        }
        return Dns.GetHostEntry(host);
    }
}

// An adapter of the device as AdapterCatalog lists it.
internal struct PacketDetails
{
    public string Name;
    public string Description;
    public int Version;
    public List<AddressRule> IncludeRules;
    public List<AddressRule> ExcludeRules;
    public string Location;
    public List<string> Tags;
}

internal sealed class AddressRule
{
    public string Address;
    public string Mask;
}

internal sealed class ItemBuffers
{
    public string[] ItemLabels;
    public string[] ItemValues;
}

internal enum FilterAction : int { Deny = 0, Allow = 1 }

// The device's primary network and the routes through it (the router's LAN side).
internal sealed class AddressFilter : IRouteChecker, IFlagChecker
{
    private static readonly AddressFilter instance = new AddressFilter();
    private readonly List<IPAddress> primaryRoutes = new List<IPAddress>();

    public static AddressFilter Instance() { return instance; }

    public bool IsUbiquityRouter()
    {
        return SupportClient.Platform == PlatformKind.UbiquityRouter;
    }

    public bool Initialize()
    {
        ReapplyRoutes();
        return true;
    }

    public bool IsAddressInPrimaryNetwork(IPAddress address)
    {
        lock (primaryRoutes)
        {
            if (!primaryRoutes.Contains(address)) primaryRoutes.Add(address);
        }
        return NetUtil.IsReachable(address.ToString());
    }

    public bool IsInPrimaryNetwork(string host)
    {
        IPAddress address;
        return IPAddress.TryParse(host, out address) && IsAddressInPrimaryNetwork(address);
    }

    public void ReapplyRoutes()
    {
        lock (primaryRoutes)
        {
            primaryRoutes.RemoveAll(address => !NetUtil.IsReachable(address.ToString()));
        }
    }

    public bool ValidateRoute(IPAddress address, string host, IPAddress gateway)
    {
        return !HasConflict(address, host, gateway);
    }

    // An address conflicts when it lies in a network of this machine other than the gateway's, or in one of the
    // address ranges that the device reaches (the range editor's list).
    public bool HasConflict(IPAddress address, string netmask, IPAddress gateway)
    {
        uint value = NetUtil.AddressToUInt32(address);
        foreach (SettingsManager.SettingEntry range in SettingsManager.GetInstance().GetEntries())
        {
            if (value >= NetUtil.ParseAddress(range.Key) && value <= NetUtil.ParseAddress(range.Value))
                return true;
        }
        uint mask = NetUtil.ParseAddress(netmask);
        return NetUtil.IsReachable(address.ToString()) && (NetUtil.AddressToUInt32(address) & mask) != (NetUtil.AddressToUInt32(gateway) & mask);
    }

    public bool IsPrivateAddress(uint address)
    {
        return (address >> 24) == 10 || (address >> 20) == 0xac1 || (address >> 16) == 0xc0a8;
    }

    // Network, broadcast and loopback addresses cannot be given to a device.
    public bool IsReserved(uint address)
    {
        byte last = (byte)address;
        return last == 0 || last == 255 || (address >> 24) == 127;
    }
}

internal static class SystemState
{
    public static bool IsNetworkReady()
    {
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                return true;
        }
        return false;
    }
}

// Settings lists of the device configuration: adapters to filter and jobs still to do at start.
internal sealed class AppConfig
{
    private static readonly AppConfig instance = new AppConfig();
    public static AppConfig GetInstance() { return instance; }

    private static List<string> ReadList(string name)
    {
        List<string> list = new List<string>();
        foreach (string item in SettingsStore.GetInstance().GetStringSetting(name, string.Empty).Split(';'))
        {
            if (item.Length != 0) list.Add(item);
        }
        return list;
    }

    public List<string> GetFilteredAdapters() { return ReadList("FilteredAdapters"); }
    public List<string> GetPendingJobs() { return ReadList("PendingJobs"); }
}

// The computer's own identity: MAC, system family, licence code, board and chassis.
internal sealed class DeviceInfo
{
    public enum BoardType : int { None = 0, Unknown = 1, Standard = 2, WiFiPreconfigured = 3 }
    public enum ChassisType : int { None = 0, Unknown = 1, Panel = 2, Box = 3 }

    public byte[] GetPhysicalMac()
    {
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
            if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Length == 6)
                return mac;
        }
        return null;
    }

    // A computer that is not one of the device families has no family, licence code, board or chassis.
    public SystemFamily GetSystemFamily() { return SystemFamily.Unknown; }
    public LicenseCode GetLicenseCode() { return LicenseCode.None; }
    public BoardType GetBoardType() { return BoardType.None; }
    public ChassisType GetChassisType() { return ChassisType.None; }
}

internal static class OperatingSystemInfo
{
    public struct OsVersionInfo
    {
        public int ServicePackMajor;
        public int SuiteMask;
    }

    public static OsVersionInfo GetOsVersionInfo()
    {
        OsVersionInfo info = new OsVersionInfo();
        info.ServicePackMajor = 0;
        info.SuiteMask = 0;
        return info;
    }

    public static int GetBuildNumber() { return Environment.OSVersion.Version.Build; }
    public static int GetMajorVersion() { return Environment.OSVersion.Version.Major; }
    public static int GetMinorVersion() { return Environment.OSVersion.Version.Minor; }
    public static bool IsServerEdition() { return false; }
}

// Watches the device: addresses, licence file, transport key, hardware state.
internal sealed class NetworkMonitor
{
    private SupportClient client;
    private string lastAddresses;
    private int lastHardware = -1;

    public NetworkMonitor(SupportClient client)
    {
        this.client = client;
        lastAddresses = string.Join(",", GetAllPrivateIP());
    }

    public string[] GetAllPrivateIP()
    {
        List<string> result = new List<string>();
        foreach (PacketDetails adapter in AdapterCatalog.GetAdapters())
        {
            foreach (AddressRule rule in adapter.IncludeRules)
                result.Add(rule.Address);
        }
        return result.ToArray();
    }

    // The bridge addresses of a router's pass-through mode; a computer has none.
    public string[] GetAllPrivateBridgeIP()
    {
        return new string[0];
    }

    public int GetHardwareState()
    {
        return NetworkInterface.GetAllNetworkInterfaces().Length;
    }

    public void PollChanges(out bool ipChanged, out bool licenseChanged, out bool transportChanged, out bool hardwareChanged)
    {
        string addresses = string.Join(",", GetAllPrivateIP());
        ipChanged = addresses != lastAddresses;
        lastAddresses = addresses;
        int hardware = GetHardwareState();
        hardwareChanged = lastHardware != -1 && hardware != lastHardware;
        lastHardware = hardware;
        licenseChanged = false;
        transportChanged = false;
    }
}

internal sealed class HardwareProbe
{
    private int state;

    public void Update(int hardwareState)
    {
        if (state != hardwareState)
        {
            Logger.LogInfo("Hardware state " + hardwareState);
        }
        state = hardwareState;
    }
}
