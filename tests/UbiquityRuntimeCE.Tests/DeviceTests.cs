using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

public class DeviceTests
{
    // What SupportClient polls and reports: this machine's adapters' addresses (no loopback) and its processes by name.
    [Fact]
    public void MonitorsSeeThisMachinesAddressesAndProcesses()
    {
        string[] expected = NetworkInterface.GetAllNetworkInterfaces()
            .Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
            .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(unicast => unicast.Address.ToString()).ToArray();
        Assert.Equal(expected, new NetworkMonitor(null).GetAllPrivateIP());

        ProcessCpuMonitor monitor = new ProcessCpuMonitor();
        Process self = Process.GetCurrentProcess();
        System.Threading.Thread.Sleep(50); // a snapshot covers the time since the last one
        Assert.Contains(monitor.GetSnapshot(), entry => entry.Size == self.Id);
        Assert.NotEmpty(monitor.GetProcessName(self.Id));
    }
}
