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
    private static uint minimumVersion;

    internal sealed class Device
    {
        public byte[] Id;
        public string Name;
        public string AnonymousId;
        public string AnonymousPassword;
        public byte[] Blob;
        public string Addresses = string.Empty;
        public bool AssistanceRequested;
        public int DomainId;
        public bool LogEnabled = true;
        public Session Session;
        public string MigrationServer;
        public readonly List<Supervisor> Supervisors = new List<Supervisor>();
        public readonly List<MetaRecord> Log = new List<MetaRecord>();
    }

    internal sealed class Session
    {
        public SslStream Stream;
        public Device Device;
        public DateTime Connected = DateTime.Now;
        public int Pongs;
    }

    // A supervisor that this stand-in logs in for the commands: it reaches the device through the server.
    internal sealed class Supervisor
    {
        public byte[] Id;
        public string Name;
        public bool Quiet;
    }

    // What the device sends to a supervisor, as the supervisor's side prints it.
    private static void Relay(Supervisor supervisor, MessageKind kind, byte[] payload)
    {
        string text = string.Empty;
        switch (kind)
        {
            case MessageKind.ConnectReply:
                ProtocolMessage reply = BinarySerializer.Deserialize<ProtocolMessage>(payload);
                text = reply.DeviceName + " " + reply.PrivateIP;
                break;
            case MessageKind.RuntimeAccessAuthorization:
                text = BinarySerializer.Deserialize<AccessAuthorization>(payload).Granted ? "granted" : "denied";
                break;
            case MessageKind.ServerCommand:
                ServerConfig config = BinarySerializer.Deserialize<ServerConfig>(payload);
                text = config.Command + " " + config.Address;
                break;
            case MessageKind.DropSupervisorConnectionNotify:
                text = "dropped";
                break;
            case MessageKind.KeepAlive:
                return;
        }
        Console.WriteLine("-> supervisor " + supervisor.Name + ": " + kind + " " + text);
    }

    // The devices registered on the connections open now.
    private static List<Device> ConnectedDevices()
    {
        List<Device> current = new List<Device>();
        lock (sync)
            foreach (Session session in sessions)
                if (session.Device != null) current.Add(session.Device);
        return current;
    }

    // Keep-alives of the supervisors that are not quiet.
    private static void KeepSupervisorsAlive()
    {
        while (true)
        {
            Thread.Sleep(5000);
            foreach (Device device in ConnectedDevices())
                foreach (Supervisor supervisor in device.Supervisors.ToArray())
                    if (!supervisor.Quiet)
                        try { Send(device.Session, MessageKind.KeepAlive, null, supervisor.Id); } catch (Exception) { }
        }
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
                Microsoft.Win32.Registry.SetValue(settings, "AutoConnectRegKey", "1");
            }
            return 0;
        }
        int port = int.Parse(args[0]);
        certificate = new X509Certificate2(args[1], string.Empty);
        stateFolder = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "ubiquity-server");
        Directory.CreateDirectory(stateFolder);
        LoadDevices();
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Thread pinger = new Thread(PingLoop) { IsBackground = true };
        pinger.Start();
        new Thread(KeepSupervisorsAlive) { IsBackground = true }.Start();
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
                Supervisor supervisor = session.Device == null ? null : session.Device.Supervisors.Find(x => BitConverter.ToString(x.Id) == BitConverter.ToString(header.TargetId));
                if (supervisor != null)
                    Relay(supervisor, header.Kind, payload);
                else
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
    internal static void Send(Session session, MessageKind kind, byte[] payload, byte[] source = null)
    {
        RecordEnvelope envelope = new RecordEnvelope();
        envelope.Payload = payload ?? new byte[0];
        envelope.Header.Header = source ?? new byte[16];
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
        record.Start = new DateTimeOffset(start, offset);
        record.End = new DateTimeOffset(end, offset);
        RouteDescriptor route = new RouteDescriptor();
        route.Target = new DateTimeOffset(start, offset);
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
                ServerInfo info = BinarySerializer.Deserialize<ServerInfo>(payload);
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
                AnonymousCredentials reply = new AnonymousCredentials();
                reply.Login = session.Device.AnonymousId;
                reply.Password = session.Device.AnonymousPassword;
                Send(session, MessageKind.AnonymousPasswordChangeReply, RecordSerializer.SerializeObject(reply));
                break;
            }
            case MessageKind.DeviceOpenRequestAssistanceRequest:
            {
                OrganizationInfo info = BinarySerializer.Deserialize<OrganizationInfo>(payload);
                ReplyWrapper reply = new ReplyWrapper();
                reply.Reply = session.Device.AssistanceRequested ? 1 : 0;
                session.Device.AssistanceRequested = true;
                AddLog(session.Device, "Assistance requested by " + info.Organization + "/" + info.Department + "/" + info.Location, DateTime.Now, DateTime.Now);
                Send(session, MessageKind.DeviceOpenRequestAssistanceReply, BinarySerializer.Serialize(reply, false));
                break;
            }
            case MessageKind.DeviceCloseRequestedAssistanceRequest:
            {
                CloseAssistanceReply reply = new CloseAssistanceReply();
                reply.Result = session.Device.AssistanceRequested ? CloseAssistanceResult.Closed : CloseAssistanceResult.NotRequested;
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
                    if (record.Start.DateTime >= range.Start && record.Start.DateTime < range.End) reply.Records.Add(record);
                }
                reply.Context = reply.Records.Count == 0 ? ExportStatus.Warning : ExportStatus.Confirm;
                TimedMessage format = new TimedMessage();
                format.Timeout = 1;
                format.Message = "{0}";
                reply.Entries = new List<TimedMessage> { format };
                Send(session, MessageKind.ConnectionLogsExportReply, BinarySerializer.Serialize(reply, false));
                break;
            }
            case MessageKind.AnonymousMigrationGetSerialNumberReply:
            {
                ReleaseInfo info = BinarySerializer.Deserialize<ReleaseInfo>(payload);
                TagSet config = new TagSet();
                config.Name = session.Device.MigrationServer;
                config.Category = string.Empty;
                config.Tags = new List<string> { "migrated from " + info.Channel };
                Send(session, MessageKind.AnonymousMigrationChangeConfigurationRequest, BinarySerializer.Serialize(config, false));
                break;
            }
            case MessageKind.AnonymousMigrationChangeConfigurationReply:
                if (BinarySerializer.Deserialize<Generation>(payload).Value == 1)
                    Send(session, MessageKind.AnonymousMigrationChangeConfigurationAcknowledge, null);
                break;
            case MessageKind.RegisterMultiLicenseSNRequest:
                // the licence side of this stand-in knows no serial: every one is refused (no reply that would
                // let the device drop its serials), nothing is registered
                Console.WriteLine("   licence serials refused: " + string.Join(", ", BinarySerializer.Deserialize<FileChunk>(payload).Entries));
                break;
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
        if (request.Flags < minimumVersion)
        {
            reply.Reply = LoginResult.NewerClientRequired;
            Send(session, MessageKind.RegisterDeviceReply, RecordSerializer.SerializeObject(reply));
            return;
        }
        string key = BitConverter.ToString(request.Salt);
        Device device;
        lock (sync)
        {
            // a device that presents a blob must be the one the blob was given to
            if (request.Digest != null && request.Digest.Length > 0)
            {
                Device owner = null;
                foreach (KeyValuePair<string, Device> known in devices)
                    if (known.Value.Blob != null && BitConverter.ToString(known.Value.Blob) == BitConverter.ToString(request.Digest)) owner = known.Value;
                LoginResult refusal = owner == null ? LoginResult.DeviceRegistrationErrorMachineInBlobNotFound
                    : owner != (devices.ContainsKey(key) ? devices[key] : null) ? LoginResult.DeviceRegistrationErrorBlobAndPassedHWMismatch : LoginResult.Accepted;
                if (refusal != LoginResult.Accepted)
                {
                    Console.WriteLine("   registration refused: " + refusal);
                    reply.Reply = refusal;
                    Send(session, MessageKind.RegisterDeviceReply, RecordSerializer.SerializeObject(reply));
                    return;
                }
            }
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
            SaveDevices();
        }
        session.Device = device;
        device.Session = session;
        device.Addresses = request.Format;
        Console.WriteLine("   registered " + device.Name + " addresses " + request.Format + " platform " + request.Rows + " oem " + request.OemId);
        reply.Reply = LoginResult.Accepted;
        reply.DomainID = device.DomainId;
        reply.LogEnabled = device.LogEnabled;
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

    // One command a line: sends one server-initiated message to the connected devices, built from its arguments.
    private static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "minversion")
            {
                // devices whose version number is lower must update before they can register
                minimumVersion = uint.Parse(words[1]);
                continue;
            }
            foreach (Device device in ConnectedDevices())
            {
                try
                {
                    Execute(device, words);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("command failed: " + exception.Message);
                }
            }
            SaveDevices();
        }
    }

    private static void Execute(Device device, string[] words)
    {
        string argument = words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : string.Empty;
        switch (words[0])
        {
            case "rename":
            {
                device.Name = argument;
                EditDeviceReplyMessage reply = new EditDeviceReplyMessage();
                reply.DeviceID = device.Id;
                reply.DeviceName = device.Name;
                Send(device.Session, MessageKind.EditDeviceReply, RecordSerializer.SerializeObject(reply));
                break;
            }
            case "owner":
            {
                // the owner's name; the role is the licence that this stand-in's licence side grants: none
                UserInfo info = new UserInfo();
                info.Name = argument;
                info.Role = LicenseType.Undefined;
                Send(device.Session, MessageKind.DeviceRegistrationInfo, RecordSerializer.SerializeObject(info));
                break;
            }
            case "account":
            {
                device.DomainId = int.Parse(words[1]);
                ConfigRecord notify = new ConfigRecord();
                notify.ConnectedDeviceID = device.DomainId;
                notify.Login = device.DomainId == 0 ? device.AnonymousId : string.Empty;
                notify.Password = device.DomainId == 0 ? device.AnonymousPassword : string.Empty;
                notify.LogEnabled = device.LogEnabled;
                notify.CanRequestAssistance = device.DomainId != 0;
                notify.AssistanceRequested = device.AssistanceRequested;
                Send(device.Session, MessageKind.RegisterDeviceAccountNotify, RecordSerializer.SerializeObject(notify));
                break;
            }
            case "log":
            {
                device.LogEnabled = argument == "on";
                ToggleFlags flags = new ToggleFlags();
                flags.IsEnabled = true;
                flags.IsVisible = device.LogEnabled;
                Send(device.Session, MessageKind.DeviceConfigurationNotify, BinarySerializer.Serialize(flags, false));
                break;
            }
            case "canrequest":
            {
                CanRequestAssistanceNotify notify = new CanRequestAssistanceNotify();
                notify.Value = argument == "on";
                Send(device.Session, MessageKind.DeviceCanRequestAssistanceNotify, BinarySerializer.Serialize(notify, false));
                break;
            }
            case "requireinfo":
            {
                FlagWrapper notify = new FlagWrapper();
                notify.Value = argument == "on";
                Send(device.Session, MessageKind.DeviceRequireInfoForAssistanceRequestNotify, BinarySerializer.Serialize(notify, false));
                break;
            }
            case "closeassistance":
            {
                // a supervisor took or closed the request: the device's request is no longer open
                device.AssistanceRequested = false;
                AssistanceRequestNotify notify = new AssistanceRequestNotify();
                notify.RequestTime = new DateTimeOffset(RecordSerializer.EpochStart, TimeSpan.Zero);
                Send(device.Session, MessageKind.RequestAssistanceNotify, BinarySerializer.Serialize(notify, false));
                AddLog(device, "Assistance request closed by the server", DateTime.Now, DateTime.Now);
                break;
            }
            case "migrate":
            {
                device.MigrationServer = argument;
                SerialNumberRequest request = new SerialNumberRequest();
                request.SerialNumber = device.AnonymousId;
                Send(device.Session, MessageKind.AnonymousMigrationGetSerialNumberRequest, BinarySerializer.Serialize(request, false));
                break;
            }
            case "supervisor":
            {
                // a supervisor logs in and asks the server to connect it to the device
                Supervisor supervisor = new Supervisor();
                supervisor.Id = RandomBytes(16);
                supervisor.Name = argument;
                device.Supervisors.Add(supervisor);
                ConnectRequest request = new ConnectRequest();
                request.DeviceID = supervisor.Id;
                request.SessionName = supervisor.Name;
                request.Endpoint = "127.0.0.1";
                request.ServerInstance = device.Supervisors.Count;
                request.Flags = ConnectionFlags.RemoteDesktop | ConnectionFlags.FileTransfer | ConnectionFlags.SerialAccess | ConnectionFlags.LanAccess;
                Send(device.Session, MessageKind.ConnectRequest, RecordSerializer.SerializeObject(request));
                break;
            }
            case "session":
            {
                // session <name> on|off: the supervisor tells the device that its session is (no longer) active
                ConnectionStatus status = new ConnectionStatus();
                status.IsConnected = words[2] == "on";
                status.IsAuthenticated = true;
                status.Flags = (uint)(ConnectionFlags.RemoteDesktop | ConnectionFlags.SerialAccess);
                Send(device.Session, MessageKind.ConnectReply, BinarySerializer.Serialize(status, false), Find(device, words[1]).Id);
                break;
            }
            case "service":
            {
                // service <name> start|stop <address>: a device service that the supervisor starts or stops
                ServerConfig config = new ServerConfig();
                config.Command = words[2] == "start" ? CommandKind.Start : CommandKind.Stop;
                config.Address = words.Length > 3 ? words[3] : string.Empty;
                config.SerialPort = words.Length > 4 ? words[4] : string.Empty;
                config.SerialBaudRate = 9600;
                config.SerialDataBits = 8;
                config.SerialStopBits = 1;
                Send(device.Session, MessageKind.ServerCommand, BinarySerializer.Serialize(config, false), Find(device, words[1]).Id);
                break;
            }
            case "permissions":
            {
                // permissions <name> <flags>: the supervisor's rights change (a right taken away ends its session)
                PermissionsNotify rights = new PermissionsNotify();
                rights.DeviceID = Find(device, words[1]).Id;
                rights.Flags = (ConnectionFlags)Enum.Parse(typeof(ConnectionFlags), words[2]);
                Send(device.Session, MessageKind.UpdateUserPermissionsNotify, BinarySerializer.Serialize(rights, false));
                break;
            }
            case "quiet":
                Find(device, argument).Quiet = true;
                break;
            case "forget":
                // the server loses the device: its next registration presents a blob that nobody here has
                lock (sync)
                    foreach (string key in new List<string>(devices.Keys))
                        if (devices[key] == device) devices.Remove(key);
                Console.WriteLine("   forgot " + device.Name);
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    private static Supervisor Find(Device device, string name)
    {
        return device.Supervisors.Find(x => x.Name == name);
    }

    // The devices the server knows, kept in the state folder: hardware key, id, name, anonymous account, blob, domain.
    private static void SaveDevices()
    {
        List<string> lines = new List<string>();
        lock (sync)
            foreach (KeyValuePair<string, Device> known in devices)
                lines.Add(string.Join("\t", known.Key, Convert.ToBase64String(known.Value.Id), known.Value.Name, known.Value.AnonymousId,
                    known.Value.AnonymousPassword, Convert.ToBase64String(known.Value.Blob), known.Value.DomainId, known.Value.LogEnabled));
        File.WriteAllLines(Path.Combine(stateFolder, "devices.txt"), lines);
    }

    private static void LoadDevices()
    {
        string file = Path.Combine(stateFolder, "devices.txt");
        if (!File.Exists(file)) return;
        foreach (string line in File.ReadAllLines(file))
        {
            string[] fields = line.Split('\t');
            Device device = new Device();
            device.Id = Convert.FromBase64String(fields[1]);
            device.Name = fields[2];
            device.AnonymousId = fields[3];
            device.AnonymousPassword = fields[4];
            device.Blob = Convert.FromBase64String(fields[5]);
            device.DomainId = int.Parse(fields[6]);
            device.LogEnabled = bool.Parse(fields[7]);
            devices[fields[0]] = device;
        }
    }
}
