/*
 * Builds the device's list of DNS servers and uses it to resolve a host name.
 * GetDnsServerAddresses walks the adapter table from GetAdaptersInfo and, for each active adapter,
 * reads its server entries from the registry through GetInterfaceNameServers. ResolveHost passes
 * the combined list to HostResolver. The two helpers are static and keep no state between calls.
 */
using System;
using System.Net;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text;

internal sealed class RegistryDnsResolver
{
    #region Private Vars
    #endregion
    #region Public Methods

    /// <summary>
    /// Throws when no server was found. When AddressFilter reports a router, routes are reapplied
    /// before the query is sent.
    /// </summary>
    public IPHostEntry ResolveHost(string hostName)
    {
        List<string> servers = GetDnsServerAddresses();

        if (servers.Count == 0)
        {
            Logger.LogError("DNS Not Available Using Default");
            throw new Exception("DNS Not Defined");
        }
        if (AddressFilter.Instance().IsUbiquityRouter())
        {
            AddressFilter.Instance().ReapplyRoutes();
        }
        string query = "DNS Query:" + hostName + " Servers:";
        // The separator test compares values, so no comma goes before the first server or before
        // any repeat of it: servers a and b give "Servers:a,b".
        foreach (string ip in servers)
            query += ((servers[0] == ip) ? string.Empty : ",") + ip;
        Logger.LogInfo(query);
        HostResolver resolver = new HostResolver(servers);
        IPHostEntry entry = resolver.ResolveHost(hostName);
        // Only the first address of the result is logged.
        Logger.LogInfo("DNS Result:" + entry.AddressList[0].ToString());
        return entry;
    }

    /// <summary>
    /// work around code for querying dns from the wince registry
    /// </summary>
    public static List<string> GetDnsServerAddresses()
    {
        List<string> servers = new List<string>();
        IntPtr buffer = IntPtr.Zero;
        try
        {
            int bufferSize = 0; int status;
            // The first call passes a null buffer so that it only fills in bufferSize. Any status
            // other than 0 or 111 counts as failure.
            status = NativeMethods.GetAdaptersInfo(IntPtr.Zero, ref bufferSize);
            if (status != 111 && status != 0)
                throw new SystemException();
            // The buffer is sized from the first call and released in the finally block whatever
            // happens.
            buffer = NativeMethods.LocalAlloc(64, bufferSize);
            status = NativeMethods.GetAdaptersInfo(buffer, ref bufferSize);
            if (status == 0)
            {
                for (AdapterEnumerator adapter = new AdapterEnumerator(buffer, 0); adapter != null; adapter = adapter.GetNext())
                {
                    // An adapter counts as active only when its address and mask are both non-zero
                    // and the address text contains a dot.
                    bool active = (adapter.GetIpAddressList().GetIpAddress().GetString() != "0.0.0.0" && adapter.GetIpAddressList().GetIpMask().GetString() != "0.0.0.0" && adapter.GetIpAddressList().GetIpAddress().GetString().IndexOf(".") != -1);
                    if (active)
                    {
                        List<string> interfaceServers = GetInterfaceNameServers(adapter.GetAdapterName());
                        foreach (string server in interfaceServers)
                        {
                            // Empty or non-address registry entries are dropped. Duplicates across
                            // adapters are kept.
                            bool valid = !string.IsNullOrEmpty(server) && NetUtil.IsIPAddress(server);
                            if (valid)
                                servers.Add(server);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the caller gets the servers collected so far,
            // possibly none.
            Logger.LogError("DNS Registry Parse Failed:" + ex.Message);
        }
        finally
        {
            if (buffer != IntPtr.Zero)
                NativeMethods.LocalFree(buffer);
        }
        return servers;
    }
    public static List<string> GetInterfaceNameServers(string interfaceName)
    {
        List<string> servers = new List<string>();
        if (!string.IsNullOrEmpty(interfaceName))
        {
            // EnableDHCP picks the source. 0 reads the static DNS value and 1 reads DhcpDNS. A
            // missing flag reads both, static entries first, and any other number reads neither.
            object dhcpFlag = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Comm\Tcpip\Parms\TcpipInterfaces\" + interfaceName, "EnableDHCP", null);//Int32
            if (dhcpFlag == null || (int)dhcpFlag == 0)
            {
                // The value must be a multi-string, or the cast throws; GetDnsServerAddresses
                // catches that exception.
                string[] staticAddresses = (string[])Registry.GetValue(@"HKEY_LOCAL_MACHINE\Comm\Tcpip\Parms\TcpipInterfaces\" + interfaceName, "DNS", null);
                if (staticAddresses != null)
                {
                    foreach (string address in staticAddresses)
                        servers.Add(address);
                }
            }
            if (dhcpFlag == null || (int)dhcpFlag == 1)
            {
                string[] dhcpAddresses = (string[])Registry.GetValue(@"HKEY_LOCAL_MACHINE\Comm\Tcpip\Parms\TcpipInterfaces\" + interfaceName, "DhcpDNS", null);
                if (dhcpAddresses != null)
                {
                    foreach (string address in dhcpAddresses)
                        servers.Add(address);
                }
            }
        }
        return servers;
    }
    #endregion
}
