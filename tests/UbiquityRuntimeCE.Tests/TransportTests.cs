using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

public class TransportTests
{
    // A certificate for 127.0.0.1 made with openssl (PEM for the trust store, PKCS#12 for the test server).
    internal static string[] MakeCertificate(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "ubiquity-tests-" + name);
        Directory.CreateDirectory(dir);
        string pem = Path.Combine(dir, "server.crt"), key = Path.Combine(dir, "server.key"), pfx = Path.Combine(dir, "server.pfx");
        Run("req -x509 -newkey rsa:2048 -nodes -keyout " + key + " -out " + pem + " -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1,DNS:localhost");
        Run("pkcs12 -export -out " + pfx + " -inkey " + key + " -in " + pem + " -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        return new[] { File.ReadAllText(pem), pfx };
    }

    private static void Run(string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
        {
            process.StandardError.ReadToEnd();
            process.WaitForExit();
        }
    }

    // One frame from the device to a TLS server and one back, as the server link carries them.
    private static int Serve(TcpListener listener, X509Certificate2 certificate, byte[][] received)
    {
        using (TcpClient client = listener.AcceptTcpClient())
        using (SslStream stream = new SslStream(client.GetStream()))
        {
            stream.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
            byte[] header = new byte[RecordSerializer.HeaderSize];
            Read(stream, header, header.Length);
            NativeBuffer descriptor = RecordSerializer.ReadDescriptor(header);
            byte[] payload = new byte[descriptor.Flags];
            Read(stream, payload, payload.Length);
            received[0] = payload;
            RecordEnvelope reply = new RecordEnvelope();
            reply.Payload = payload;
            reply.Header.Header = new byte[16];
            reply.Header.Footer = new byte[16];
            reply.Header.Kind = MessageKind.ServerDevicePing;
            reply.Header.Flags = payload.Length;
            byte[] frame = RecordSerializer.SerializeEnvelope(reply);
            stream.Write(frame, 0, frame.Length);
            Thread.Sleep(500);
            return 0;
        }
    }

    // The TLS stream of Runtime0 completes a real handshake against the trust store and carries data both ways,
    // directly or through the proxy that the settings give.
    private static void ConnectAndExchange(string[] certificate, ProxyType proxyType, ushort proxyPort)
    {
        TlsSocketStream.SetTargetHost("#UbiquityTrustStore\n" + certificate[0]);
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        byte[][] received = new byte[1][];
        Thread server = new Thread(() => Serve(listener, new X509Certificate2(certificate[1], string.Empty), received));
        server.Start();

        ConnectionManager manager = new ConnectionManager("127.0.0.1", string.Empty, proxyType, "127.0.0.1", proxyPort, string.Empty, string.Empty,
            port, 0, ConnectionManager.ConnectionMode.None, ConnectionManager.ConnectionMode.None, "test");
        ManualResetEvent connected = new ManualResetEvent(false), answered = new ManualResetEvent(false);
        RecordEnvelope answer = new RecordEnvelope();
        manager.AddServerAddressRequestedHandler(delegate { connected.Set(); });
        manager.AddDataReceivedHandler(delegate (object sender, ProgressEventArgs e) { answer = e.Progress; answered.Set(); });
        manager.Connect();
        Assert.True(connected.WaitOne(15000));
        Assert.Equal(0, manager.SSLResult);
        Assert.Equal(global::ConnectionState.Connected, manager.ConnectionStatus);

        AnonymousCredentials sent = new AnonymousCredentials();
        sent.Login = "device";
        sent.Password = new string('s', 40000); // more than the 64 KiB of one send buffer
        Assert.True(manager.SendRequest(new byte[] { 1 }, null, MessageKind.AnonymousPasswordChangeRequest, sent, PatchOption.None));
        Assert.True(answered.WaitOne(15000));
        Assert.Equal(MessageKind.ServerDevicePing, answer.Header.Kind);
        Assert.Equal(sent.Password, BinarySerializer.Deserialize<AnonymousCredentials>(answer.Payload).Password);
        manager.Dispose();
        server.Join();
        listener.Stop();
    }

    [Fact]
    public void ServerLinkCarriesRecordsOverTrustedTls()
    {
        ConnectAndExchange(MakeCertificate("tls"), ProxyType.None, 0);
    }

    // A proxy for one connection: HTTP CONNECT or SOCKS5 (no login), then bytes both ways; notes the target.
    private static void RunProxy(TcpListener proxy, bool socks, List<string> targets)
    {
        using (TcpClient client = proxy.AcceptTcpClient())
        {
            NetworkStream stream = client.GetStream();
            string host;
            int port;
            if (socks)
            {
                byte[] b = new byte[300];
                Read(stream, b, 2);
                Read(stream, b, b[1]);
                stream.Write(new byte[] { 5, 0 }, 0, 2);
                Read(stream, b, 5);
                int length = b[4];
                Read(stream, b, length + 2);
                host = Encoding.ASCII.GetString(b, 0, length);
                port = b[length] << 8 | b[length + 1];
                stream.Write(new byte[] { 5, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
            }
            else
            {
                string request = string.Empty;
                while (!request.EndsWith("\r\n\r\n")) request += (char)stream.ReadByte();
                string[] target = request.Split(' ')[1].Split(':');
                host = target[0];
                port = int.Parse(target[1]);
                byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(established, 0, established.Length);
            }
            lock (targets) targets.Add(host + ":" + port);
            using (TcpClient server = new TcpClient(host, port))
            {
                Thread up = new Thread(() => { try { stream.CopyTo(server.GetStream()); } catch (Exception) { } });
                up.Start();
                try { server.GetStream().CopyTo(stream); } catch (Exception) { }
            }
        }
    }

    private static void Read(Stream stream, byte[] buffer, int count)
    {
        for (int done = 0; done < count; ) done += stream.Read(buffer, done, count - done);
    }

    [Fact]
    public void ServerLinkGoesThroughHttpAndSocks5Proxies()
    {
        string[] certificate = MakeCertificate("proxy");
        foreach (ProxyType type in new[] { ProxyType.HTTP, ProxyType.SOCKS5 })
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            List<string> targets = new List<string>();
            Thread proxyThread = new Thread(() => RunProxy(proxy, type == ProxyType.SOCKS5, targets)) { IsBackground = true };
            proxyThread.Start();
            ConnectAndExchange(certificate, type, (ushort)((IPEndPoint)proxy.LocalEndpoint).Port);
            Assert.Single(targets);
            Assert.StartsWith("127.0.0.1:", targets[0]);
            proxy.Stop();
        }
    }

    // A certificate that the trust store does not hold ends the handshake with the error that the link reports.
    [Fact]
    public void UntrustedCertificateIsReported()
    {
        string[] trusted = MakeCertificate("trusted");
        string[] other = MakeCertificate("other");
        Assert.Equal(CertificateErrorCode.INVALID_CERTIFICATE, TlsSocketStream.SetTargetHost("#UbiquityTrustStore\n"));
        Assert.Equal(CertificateErrorCode.OK, TlsSocketStream.SetTargetHost("#UbiquityTrustStore\n" + trusted[0]));
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Thread server = new Thread(() =>
        {
            try { Serve(listener, new X509Certificate2(other[1], string.Empty), new byte[1][]); } catch (Exception) { }
        });
        server.Start();
        ConnectionManager manager = new ConnectionManager("127.0.0.1", string.Empty, ProxyType.None, string.Empty, 0, string.Empty, string.Empty,
            port, 0, ConnectionManager.ConnectionMode.None, ConnectionManager.ConnectionMode.None, "test");
        ManualResetEvent connected = new ManualResetEvent(false);
        manager.AddServerAddressRequestedHandler(delegate { connected.Set(); });
        manager.Connect();
        Assert.True(connected.WaitOne(15000));
        Assert.Equal((int)CertificateErrorCode.SELF_SIGNED_CERTIFICATE, manager.SSLResult);
        manager.Dispose();
        listener.Stop();
    }

    // A security file dropped for import replaces the one an earlier import left in the trust store.
    [Fact]
    public void ImportedSecurityFileReplacesTheStoresFile()
    {
        string store = Path.Combine(Path.GetTempPath(), "ubiquity-import-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(store);
        Microsoft.Win32.Registry.SetValue(LocalizationResources.AppResources.TrustStoreRegistryKey, "Path", store);
        File.WriteAllText(Path.Combine(store, "Security.conf"), "#UbiquityTrustStore\n" + MakeCertificate("old")[0]);
        string dropped = Path.Combine(store, "dropped"), text = "#UbiquityTrustStore\n" + MakeCertificate("new")[0];
        File.WriteAllText(dropped, text);
        TrustStore.GetInstance().ImportFile(dropped);
        Assert.Equal(text, File.ReadAllText(Path.Combine(store, "Security.conf")));
        Assert.False(File.Exists(dropped));
    }

    // A line reader over a socket: a quiet peer gives no line, and the line it sends later is read whole.
    [Fact]
    public void LineSocketWaitsOutAQuietPeerAndReadsItsLaterLine()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
        using (Socket peer = listener.AcceptSocket())
        {
            LineSocket lines = new LineSocket(client.Client);
            System.Threading.Tasks.Task<string> quiet = System.Threading.Tasks.Task.Run(() => lines.ReadLine());
            Assert.True(quiet.Wait(8000));
            Assert.Null(quiet.Result);
            peer.Send(Encoding.ASCII.GetBytes("ready\r\n"));
            Assert.Equal("ready", lines.ReadLine());
        }
        listener.Stop();
    }

    // AES-256-CBC of Runtime0 through the program's wrapper: padded on the way in, restored on the way out.
    [Fact]
    public void AesCbcRoundTrips()
    {
        using (StreamCipher cipher = new StreamCipher(new byte[32], new byte[16]))
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("supervisor data");
            byte[] encrypted = cipher.Encrypt(data, 0, data.Length);
            Assert.Equal(16, encrypted.Length);
            Assert.NotEqual(data, encrypted);
            Assert.Equal(data, cipher.Decrypt(encrypted, 0, encrypted.Length));
        }
    }
}
