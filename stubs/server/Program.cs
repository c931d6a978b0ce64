// Stand-in for the remote-support server: a small TLS server on loopback that speaks the device protocol
// (the program's own framing and message structs) and does the server's side of each conversation from
// what the device sends and the state it keeps (registered devices, connection log, delivered logs).
// Usage: UbiquityServerStub.exe <port> <certificate.pfx> [state folder]; commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

internal static class StubServer
{
    private static readonly object sync = new object();
    private static readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
    private static readonly List<Session> sessions = new List<Session>();
    private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
    private static X509Certificate2 certificate;
    private static string stateFolder;

    internal sealed class Device
    {
        public byte[] Id;
        public string Name;
        public string AnonymousId;
        public string AnonymousPassword;
        public byte[] Blob;
        public string Addresses = string.Empty;
        public bool AssistanceRequested;
        public readonly List<MetaRecord> Log = new List<MetaRecord>();
    }

    internal sealed class Session
    {
        public SslStream Stream;
        public Device Device;
        public DateTime Connected = DateTime.Now;
        public int Pongs;
    }

    private static int Main(string[] args)
    {
        if (args[0] == "--setup")
        {
            // The registry values the program's start reads, and the settings that point it at this server.
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Ubiquity\QPlatform", "Path", args[1]);
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Ubiquity\TrustStore", "Path", args[2]);
            string settings = @"HKEY_CURRENT_USER\Software\Ubiquity\RuntimeCE";
            if (Microsoft.Win32.Registry.GetValue(settings, "Server1RegKey", null) == null)
            {
                Microsoft.Win32.Registry.SetValue(settings, "Server1RegKey", args[3]);
                Microsoft.Win32.Registry.SetValue(settings, "Server2RegKey", args[3]);
                Microsoft.Win32.Registry.SetValue(settings, "PortRegKey", args[4]);
            }
            return 0;
        }
        int port = int.Parse(args[0]);
        certificate = new X509Certificate2(args[1], string.Empty);
        stateFolder = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "ubiquity-server");
        Directory.CreateDirectory(stateFolder);
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Thread pinger = new Thread(PingLoop) { IsBackground = true };
        pinger.Start();
        Thread prober = new Thread(() => AnswerProbes(port)) { IsBackground = true };
        prober.Start();
        Thread console = new Thread(ReadCommands) { IsBackground = true };
        console.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread thread = new Thread(() => Serve(client)) { IsBackground = true };
            thread.Start();
        }
    }

    private static string Random(string alphabet, int length)
    {
        byte[] bytes = new byte[length];
        random.GetBytes(bytes);
        char[] chars = new char[length];
        for (int i = 0; i < length; i++) chars[i] = alphabet[bytes[i] % alphabet.Length];
        return new string(chars);
    }

    private static byte[] RandomBytes(int length)
    {
        byte[] bytes = new byte[length];
        random.GetBytes(bytes);
        return bytes;
    }

    private static void Serve(TcpClient client)
    {
        Session session = new Session();
        try
        {
            session.Stream = new SslStream(client.GetStream(), false);
            session.Stream.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
            lock (sync) sessions.Add(session);
            Console.WriteLine("device connected");
            while (true)
            {
                byte[] headerBytes = ReadExactly(session.Stream, RecordSerializer.HeaderSize);
                if (headerBytes == null) break;
                NativeBuffer header = RecordSerializer.ReadDescriptor(headerBytes);
                byte[] payload = ReadExactly(session.Stream, header.Flags) ?? new byte[0];
                Handle(session, header.Kind, payload);
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine("connection ended: " + exception.Message);
        }
        lock (sync)
        {
            sessions.Remove(session);
            if (session.Device != null)
            {
                AddLog(session.Device, "Connection", session.Connected, DateTime.Now);
            }
        }
        client.Close();
        Console.WriteLine("device disconnected");
    }

    private static byte[] ReadExactly(Stream stream, int count)
    {
        byte[] data = new byte[count];
        int done = 0;
        while (done < count)
        {
            int read = stream.Read(data, done, count - done);
            if (read <= 0) return null;
            done += read;
        }
        return data;
    }

    // Sends a record: payload serialized with the serializer that the device reads this kind with.
    internal static void Send(Session session, MessageKind kind, byte[] payload)
    {
        RecordEnvelope envelope = new RecordEnvelope();
        envelope.Payload = payload ?? new byte[0];
        envelope.Header.Header = new byte[16];
        envelope.Header.Footer = session.Device != null ? Pad(session.Device.Id) : new byte[16];
        envelope.Header.Kind = kind;
        envelope.Header.Length = envelope.Payload.Length;
        envelope.Header.Flags = envelope.Payload.Length;
        byte[] frame = RecordSerializer.SerializeEnvelope(envelope);
        lock (session)
        {
            session.Stream.Write(frame, 0, frame.Length);
            session.Stream.Flush();
        }
    }

    private static byte[] Pad(byte[] id)
    {
        byte[] padded = new byte[16];
        Buffer.BlockCopy(id, 0, padded, 0, Math.Min(16, id.Length));
        return padded;
    }

    private static void AddLog(Device device, string action, DateTime start, DateTime end)
    {
        MetaRecord record = new MetaRecord();
        record.Title = device.Name;
        record.Author = device.AnonymousId;
        record.Summary = "Ubiquity";
        record.Url = device.Addresses;
        TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(start);
        record.Start = new DateSpan(start, offset);
        record.End = new DateSpan(end, offset);
        RouteDescriptor route = new RouteDescriptor();
        route.Target = new DateSpan(start, offset);
        route.Flags = 1;
        route.Tags = new List<string> { action };
        record.Tags = new List<RouteDescriptor> { route };
        device.Log.Add(record);
    }

    private static void Handle(Session session, MessageKind kind, byte[] payload)
    {
        Console.WriteLine("<- " + kind);
        switch (kind)
        {
            case MessageKind.RegisterDeviceAgentV3:
                Register(session, BinarySerializer.Deserialize<ImageHeader>(payload));
                break;
            case MessageKind.DeviceServerPong:
                session.Pongs++;
                break;
            case MessageKind.UpdateIPV2:
            {
                ServerInfo2 info = BinarySerializer.Deserialize<ServerInfo2>(payload);
                if (session.Device != null) session.Device.Addresses = info.Name;
                Console.WriteLine("   addresses " + info.Name + " bridge " + info.Version);
                break;
            }
            case MessageKind.BlobIDRequest:
            {
                BytesHolder reply = new BytesHolder();
                reply.Data = session.Device.Blob;
                Send(session, MessageKind.BlobIDReply, RecordSerializer.SerializeObject(reply));
                break;
            }
            case MessageKind.AnonymousPasswordChangeRequest:
            {
                session.Device.AnonymousPassword = Random("abcdefghkmnpqrstuvwxyz23456789", 8);
                Credentials2 reply = new Credentials2();
                reply.Login = session.Device.AnonymousId;
                reply.Password = session.Device.AnonymousPassword;
                Send(session, MessageKind.AnonymousPasswordChangeReply, RecordSerializer.SerializeObject(reply));
                break;
            }
            case MessageKind.DeviceOpenRequestAssistanceRequest:
            {
                OrganizationInfo info = BinarySerializer.Deserialize<OrganizationInfo>(payload);
                CvWrapper reply = new CvWrapper();
                reply.Reply = session.Device.AssistanceRequested ? 1 : 0;
                session.Device.AssistanceRequested = true;
                AddLog(session.Device, "Assistance requested by " + info.Organization + "/" + info.Department + "/" + info.Location, DateTime.Now, DateTime.Now);
                Send(session, MessageKind.DeviceOpenRequestAssistanceReply, BinarySerializer.Serialize(reply, false));
                break;
            }
            case MessageKind.DeviceCloseRequestedAssistanceRequest:
            {
                ItemRef reply = new ItemRef();
                reply.Item = session.Device.AssistanceRequested ? CloseAssistanceResult.Closed : CloseAssistanceResult.NotRequested;
                session.Device.AssistanceRequested = false;
                Send(session, MessageKind.DeviceCloseRequestedAssistanceReply, BinarySerializer.Serialize(reply, false));
                break;
            }
            case MessageKind.ConnectionLogsExportRequest:
            {
                DateRange range = BinarySerializer.Deserialize<DateRange>(payload);
                Bundle reply = new Bundle();
                reply.Records = new List<MetaRecord>();
                foreach (MetaRecord record in session.Device.Log)
                {
                    if (record.Start.StartTime >= range.Start && record.Start.StartTime < range.End) reply.Records.Add(record);
                }
                reply.Context = reply.Records.Count == 0 ? ExportStatus.Warning : ExportStatus.Confirm;
                TimedMessage format = new TimedMessage();
                format.Timeout = 1;
                format.Message = "{0}";
                reply.Entries = new List<TimedMessage> { format };
                Send(session, MessageKind.ConnectionLogsExportReply, BinarySerializer.Serialize(reply, false));
                break;
            }
            case MessageKind.DeliverCrashLog:
            case MessageKind.DeliverSetupLog:
            {
                string file = Path.Combine(stateFolder, kind + "-" + DateTime.Now.Ticks + ".log");
                File.WriteAllBytes(file, payload);
                Console.WriteLine("   stored " + file);
                break;
            }
        }
    }

    // A registration: a device known by its hardware id gets its id, name and anonymous account back.
    private static void Register(Session session, ImageHeader request)
    {
        ServerConnectionInfo reply = new ServerConnectionInfo();
        if (request.Magic != 1026u || request.Salt == null || request.Salt.Length == 0)
        {
            reply.Reply = LoginResult.RefusedProtocolError;
            Send(session, MessageKind.RegisterDeviceReply, RecordSerializer.SerializeObject(reply));
            return;
        }
        string key = BitConverter.ToString(request.Salt);
        Device device;
        lock (sync)
        {
            if (!devices.TryGetValue(key, out device))
            {
                device = new Device();
                device.Id = RandomBytes(16);
                device.Name = "Device-" + key.Replace("-", string.Empty).Substring(0, 6);
                device.AnonymousId = Random("0123456789", 9);
                device.AnonymousPassword = Random("abcdefghkmnpqrstuvwxyz23456789", 8);
                device.Blob = RandomBytes(32);
                devices[key] = device;
            }
        }
        session.Device = device;
        device.Addresses = request.Format;
        Console.WriteLine("   registered " + device.Name + " addresses " + request.Format + " platform " + request.Rows + " oem " + request.OemId);
        reply.Reply = LoginResult.Accepted;
        reply.DomainID = 0;
        reply.DeviceID = device.Id;
        reply.DeviceName = device.Name;
        reply.BlobData = device.Blob;
        reply.MessageLimit = 10000;
        reply.ConnectionTimeout = 30000;
        reply.AnonymousID = device.AnonymousId;
        reply.AnonymousPassword = device.AnonymousPassword;
        reply.CanRequestAssistance = true;
        reply.AssistanceRequested = device.AssistanceRequested;
        reply.SourceIPAddr = "127.0.0.1";
        reply.PrimaryServer = "127.0.0.1";
        reply.SecondaryServer = "127.0.0.1";
        Send(session, MessageKind.RegisterDeviceReply, RecordSerializer.SerializeObject(reply));
    }

    // The server probe (PCP) on UDP: a request (probe magic, type 1, PacketHeader) is answered with type 2 and
    // the address and port that the request came from, as the device is seen from outside.
    private static void AnswerProbes(int port)
    {
        using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
        {
            int magic = RecordSerializer.TertiaryBuffer.Length;
            while (true)
            {
                IPEndPoint from = null;
                byte[] data = udp.Receive(ref from);
                if (data.Length <= magic + 2 || BitConverter.ToUInt16(data, magic) != 1) continue;
                PacketHeader request = RecordSerializer.DeserializeRange<PacketHeader>(data, magic + 2, data.Length - magic - 2);
                ProcessInfo answer = new ProcessInfo();
                answer.TransactionID = request.TransactionID;
                answer.ExternalIPAddress = from.Address.ToString();
                answer.ExternalPort = from.Port;
                byte[] payload = RecordSerializer.SerializeObject(answer);
                byte[] reply = new byte[magic + 2 + payload.Length];
                Array.Copy(RecordSerializer.TertiaryBuffer, reply, magic);
                BitConverter.GetBytes((ushort)2).CopyTo(reply, magic);
                payload.CopyTo(reply, magic + 2);
                udp.Send(reply, reply.Length, from);
                Console.WriteLine("<- probe for " + request.TargetAddress + ":" + request.TargetPort + " from " + from);
            }
        }
    }

    private static void PingLoop()
    {
        while (true)
        {
            Thread.Sleep(20000);
            List<Session> current;
            lock (sync) current = new List<Session>(sessions);
            foreach (Session session in current)
            {
                try
                {
                    Send(session, MessageKind.ServerDevicePing, null);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("unknown command: " + line);
        }
    }
}
