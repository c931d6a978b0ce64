// Stand-in for the Windows CE OS calls of NativeMethods (coredll, iphlpapi and the device's own driver
// calls): window lookup, IP helper adapter list, OEM and platform ids, reset count, register bits, USB
// wireless and the packet filter. It answers from this machine where it has the thing asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal partial class NativeMethods
{
    private static readonly List<byte[]> packetFilters = new List<byte[]>();
    private static uint clearedBits;

    // FindWindow: the window of this machine with that caption (see the MessageWindow stand-in).
    public static IntPtr FindWindow(IntPtr className, string caption)
    {
        return Microsoft.WindowsCE.Forms.MessageWindow.FindWindow(caption);
    }

    // Whether the device's system time is valid (set since boot).
    public static bool IsSystemTimeValid()
    {
        return DateTime.Now.Year >= 2000;
    }

    // The size that GetAdaptersInfo wants; the adapters themselves are read by AdapterEnumerator.
    public static int GetAdaptersInfo(IntPtr buffer, ref int bufferSize)
    {
        int needed = Math.Max(1, NetworkInterface.GetAllNetworkInterfaces().Length) * 640;
        if (buffer == IntPtr.Zero || bufferSize < needed)
        {
            bufferSize = needed;
            return 111;
        }
        return 0;
    }

    public static IntPtr LocalAlloc(int flags, int size)
    {
        return Marshal.AllocHGlobal(size);
    }

    public static IntPtr LocalFree(IntPtr buffer)
    {
        Marshal.FreeHGlobal(buffer);
        return IntPtr.Zero;
    }

    public static int GetOemId()
    {
        return 0;
    }

    // The machine identifier: /etc/machine-id on this machine.
    public static int GetPlatformIdentifier(IntPtr buffer, int size)
    {
        string id;
        try
        {
            id = File.ReadAllText("/etc/machine-id").Trim();
        }
        catch (IOException)
        {
            id = Environment.MachineName;
        }
        byte[] data = Encoding.ASCII.GetBytes(id);
        int length = Math.Min(size, data.Length);
        Marshal.Copy(data, 0, buffer, length);
        return length;
    }

    public static uint GetResetCount()
    {
        return 0;
    }

    public static void IClearRegBit(uint bit)
    {
        clearedBits |= bit;
    }

    public static bool EnableUSBWireless()
    {
        return false;
    }

    // The network driver is prepared once per start of the program.
    private static int prepared;
    public static bool PrepareNetworkDriver()
    {
        return Interlocked.Exchange(ref prepared, 1) == 0;
    }

    public static bool SetPacketFilters(List<byte[]> filters)
    {
        lock (packetFilters)
        {
            filters.AddRange(packetFilters);
            return true;
        }
    }

    public static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }
}

// Stand-in for the coredll memory calls of NativeResourceHandle.
internal partial class NativeMethods
{
    public struct MemoryInfo
    {
        public IntPtr BaseAddress;
        public IntPtr AllocationBase;
        public uint AllocationProtect;
        public UIntPtr RegionSize;
        public uint State;
        public uint Protect;
        public uint Type;
    }

    public static void FreeMemory(IntPtr pointer)
    {
        Marshal.FreeHGlobal(pointer);
    }

    public static int QueryMemory(IntPtr address, out MemoryInfo info, uint size)
    {
        info = new MemoryInfo();
        info.BaseAddress = address;
        return 0;
    }
}

// Memory of the native heap read as a stream; the handle frees it.
internal abstract class NativeMemoryStream : IDisposable
{
    protected IntPtr BufferPointer;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

// Stand-in for the IP helper's adapter list (IP_ADAPTER_INFO): this machine's interfaces.
internal sealed class AdapterEnumerator
{
    private readonly NetworkInterface adapter;
    private readonly int index;

    public AdapterEnumerator(IntPtr buffer, int index)
    {
        // as GetAdaptersInfo, without the loopback interface
        NetworkInterface[] all = Array.FindAll(NetworkInterface.GetAllNetworkInterfaces(), a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        this.index = index;
        adapter = index < all.Length ? all[index] : null;
    }

    public AdapterEnumerator Next()
    {
        AdapterEnumerator next = new AdapterEnumerator(IntPtr.Zero, index + 1);
        return next.adapter == null ? null : next;
    }

    public AdapterEnumerator GetNext() { return Next(); }
    public string GetAdapterName() { return adapter.Name; }
    public int GetVersion() { return 1; }
    public int GetLocation() { return index; }

    private NativeRecord Addresses(bool gateways)
    {
        NativeRecord first = null, last = null;
        IPInterfaceProperties properties = adapter.GetIPProperties();
        List<string[]> pairs = new List<string[]>();
        if (gateways)
        {
            foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                pairs.Add(new string[] { gateway.Address.ToString(), "0.0.0.0" });
        }
        else
        {
            foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    pairs.Add(new string[] { address.Address.ToString(), address.IPv4Mask == null ? "255.255.255.255" : address.IPv4Mask.ToString() });
        }
        if (pairs.Count == 0)
            pairs.Add(new string[] { "0.0.0.0", "0.0.0.0" });
        foreach (string[] pair in pairs)
        {
            NativeRecord record = new NativeRecord(pair[0], pair[1]);
            if (first == null) first = record; else last.Next = record;
            last = record;
        }
        return first;
    }

    public NativeRecord GetIpAddressList() { return Addresses(false); }
    public NativeRecord GetIncludeList() { return Addresses(false); }
    public NativeRecord GetExcludeList() { return Addresses(true); }
}

// One entry of an address list (IP_ADDR_STRING): address, mask and the next entry.
internal sealed class NativeRecord
{
    internal sealed class Section
    {
        private readonly string text;
        public Section(string text) { this.text = text; }
        public string GetText() { return text; }
        public string GetString() { return text; }
    }

    private readonly Section first;
    private readonly Section second;
    internal NativeRecord Next;

    public NativeRecord(string address, string mask)
    {
        first = new Section(address);
        second = new Section(mask);
    }

    public Section GetFirstSection() { return first; }
    public Section GetSecondSection() { return second; }
    public Section GetIpAddress() { return first; }
    public Section GetIpMask() { return second; }
    public NativeRecord GetLinkedRecord() { return Next; }
}

// Stand-in for the adapter control calls (open an adapter, renew its DHCP lease).
internal static class AdapterControl
{
    public static uint OpenAdapter(string name, out uint handle)
    {
        handle = 0;
        NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].Name == name)
            {
                handle = (uint)i + 1;
                return 0;
            }
        }
        return 2;
    }

    public static uint RenewAdapter(uint handle)
    {
        return handle == 0 ? 6u : 0u;
    }
}

internal static class AdapterSettings
{
    // The adapter of the default route on this machine.
    public static string GetDefaultAdapterName()
    {
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (adapter.GetIPProperties().GatewayAddresses.Count > 0)
                return adapter.Name;
        }
        return string.Empty;
    }
}
