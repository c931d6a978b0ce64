using System;
using System.Net;
using System.Threading;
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
        Assert.Contains(monitor.GetSnapshot(), entry => entry.ProcessId == self.Id);
        Assert.NotEmpty(monitor.GetProcessName(self.Id));
    }

    // The server probe reads on past a datagram that is not its answer and reports the server's answer.
    [Fact]
    public void ServerProbeReadsPastAStrayDatagram()
    {
        using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            new Thread(() => { Answer(server); Answer(server); }) { IsBackground = true }.Start();
            ServerProbe.PrimaryServerName = ServerProbe.SecondaryServerName = "127.0.0.1";
            ServerProbe probe = new ServerProbe(new[] { ((IPEndPoint)server.Client.LocalEndPoint).Port });
            ProbeResult result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            probe.AddResponseHandler((entry, success) => { result = entry; done.Set(); });
            probe.Start();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(ResultCode.PCPsvrstatus, result.Result);
        }
    }

    private static void Answer(UdpClient server)
    {
        IPEndPoint from = null;
        byte[] data = server.Receive(ref from);
        int magic = RecordSerializer.TertiaryBuffer.Length;
        PacketHeader request = RecordSerializer.DeserializeRange<PacketHeader>(data, magic + 2, data.Length - magic - 2);
        server.Send(new byte[] { 1, 2, 3 }, 3, from);
        ProcessInfo answer = new ProcessInfo { TransactionID = request.TransactionID, ExternalIPAddress = "127.0.0.1", ExternalPort = from.Port };
        byte[] payload = RecordSerializer.SerializeObject(answer);
        byte[] reply = new byte[magic + 2 + payload.Length];
        Array.Copy(RecordSerializer.TertiaryBuffer, reply, magic);
        BitConverter.GetBytes((ushort)2).CopyTo(reply, magic);
        payload.CopyTo(reply, magic + 2);
        server.Send(reply, reply.Length, from);
    }
}
