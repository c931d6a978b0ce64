using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

// SupportClient's link to the remote-support server: a TLS SocketConnection to server 1 or 2 (directly or
// through the proxy of the settings), framed records (RecordSerializer header, BinarySerializer payload),
// and the connection state that the form shows.
internal sealed class ConnectionManager : INotifyPropertyChanged, IDisposable
{
    public enum ConnectionMode : int { None = 0, Primary = 1, Secondary = 2, Ssl = 3 }

    public static ProxyType ProxyType;
    public static string ProxyHost;
    public static ushort ProxyPort;
    public static string ProxyUser;
    public static string ProxyPassword;
    public static int ActivePort;
    public static ConnectionMode CurrentSlot;

    public int ForcePort;
    public int ConnectionTimeout = 30000;

    private string[] servers = new string[2];
    private int defaultPort;
    private ConnectionMode addressMode;
    private ConnectionMode defaultMode;
    private string serverText;
    private SocketConnection connection;
    private global::ConnectionState status = global::ConnectionState.Disconnected;
    private int sslResult;
    private byte[] pending = new byte[0];
    private readonly object sync = new object();
    private int attempt;
    private bool disposed;

    private ProgressHandler dataReceived;
    private EventHandler disconnected;
    private DataHandler error;
    private MessageReceivedHandler serverAddressRequested;
    public event PropertyChangedEventHandler PropertyChanged;

    public ConnectionManager(string server1, string server2, ProxyType proxyType, string proxyHost, ushort proxyPort, string proxyUser,
        string proxyPassword, int port, int forcePort, ConnectionMode addressMode, ConnectionMode defaultMode, string serverText)
    {
        SetServerAddresses(server1, server2);
        ProxyType = proxyType;
        ProxyHost = proxyHost;
        ProxyPort = proxyPort;
        ProxyUser = proxyUser;
        ProxyPassword = proxyPassword;
        defaultPort = port;
        ForcePort = forcePort;
        this.addressMode = addressMode;
        this.defaultMode = defaultMode;
        this.serverText = serverText;
    }

    public void AddDataReceivedHandler(ProgressHandler handler) { lock (sync) dataReceived += handler; }
    public void AddDisconnectedHandler(EventHandler handler) { lock (sync) disconnected += handler; }
    public void AddErrorHandler(DataHandler handler) { lock (sync) error += handler; }
    public void AddServerAddressRequestedHandler(MessageReceivedHandler handler) { lock (sync) serverAddressRequested += handler; }

    public global::ConnectionState ConnectionStatus
    {
        get { return status; }
    }

    public bool IsConnected
    {
        get { return status == global::ConnectionState.Connected || status == global::ConnectionState.ConnectedAndValidated; }
    }

    // The certificate check of the last TLS handshake (CertificateErrorCode), 0 when it passed.
    public int SSLResult
    {
        get { return sslResult; }
    }

    private void SetStatus(global::ConnectionState value)
    {
        if (status == value)
        {
            return;
        }
        status = value;
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(StringResources.GetResourceString(-1190921553)));
        }
    }

    public void SetServerAddresses(string server1, string server2)
    {
        servers[0] = server1;
        servers[1] = server2;
    }

    // A new address takes effect at the next attempt.
    public void ResetClients()
    {
        attempt = 0;
        if (IsConnected || status == global::ConnectionState.Connecting)
        {
            Disconnect();
            Connect();
        }
    }

    private int SlotOrder(int index)
    {
        ConnectionMode first = addressMode != ConnectionMode.None ? addressMode : defaultMode;
        return first == ConnectionMode.Secondary ? 1 - index : index;
    }

    public void Connect()
    {
        lock (sync)
        {
            if (disposed || status == global::ConnectionState.Connecting || IsConnected)
            {
                return;
            }
            attempt = 0;
            SetStatus(global::ConnectionState.Connecting);
        }
        ThreadPool.QueueUserWorkItem(delegate { TryNext(); });
    }

    // Tries the servers in order; after both failed the state is Failed.
    private void TryNext()
    {
        SocketConnection next;
        string host;
        int port;
        lock (sync)
        {
            if (status != global::ConnectionState.Connecting)
            {
                return;
            }
            int slot = -1;
            while (attempt < 2 && slot == -1)
            {
                int candidate = SlotOrder(attempt++);
                if (!string.IsNullOrEmpty(servers[candidate]))
                {
                    slot = candidate;
                }
            }
            if (slot == -1)
            {
                SetStatus(global::ConnectionState.Failed);
                RaiseError(StringResources.GetResourceString(-1190921558));
                return;
            }
            host = servers[slot];
            port = ForcePort != 0 ? ForcePort : defaultPort;
            CurrentSlot = slot == 0 ? ConnectionMode.Primary : ConnectionMode.Secondary;
            ActivePort = port;
            pending = new byte[0];
            next = new BufferedChannel(host, TransportKind.SSL, SocketOptions.ContinuousReceive | SocketOptions.NoDelay);
            connection = next;
        }
        next.AddConnected(OnConnected);
        next.AddDisconnected(OnDisconnected);
        next.AddDataReceived(OnData);
        Timer timeout = null;
        timeout = new Timer(delegate
        {
            timeout.Dispose();
            if (connection == next && status == global::ConnectionState.Connecting && !next.IsActive())
            {
                Drop(next);
                TryNext();
            }
        }, null, 10000, Timeout.Infinite);
        next.ConnectWithSettings(host, port, ProxyType, ProxyHost, ProxyPort, ProxyUser, ProxyPassword);
        if (next.GetSocket() == null && connection == next && !next.IsActive())
        {
            Drop(next);
            TryNext();
        }
    }

    private void Drop(SocketConnection old)
    {
        old.RemoveDisconnected(OnDisconnected);
        old.RemoveDataReceived(OnData);
        try
        {
            old.Disconnect();
        }
        catch (Exception)
        {
        }
    }

    private void OnConnected(object sender, EventArgs e)
    {
        SocketConnection current = (SocketConnection)sender;
        if (current != connection)
        {
            return;
        }
        TlsSocketStream stream = current.GetStream();
        sslResult = stream != null && stream.GetSessionInfo() != null ? (int)stream.GetSessionInfo().GetStatus() : 0;
        SetStatus(global::ConnectionState.Connected);
        MessageReceivedHandler handler = serverAddressRequested;
        if (handler != null)
        {
            MessageReceivedArgs args = new MessageReceivedArgs();
            args.Text = serverText;
            handler(this, args);
        }
    }

    private void OnDisconnected(object sender, EventArgs e)
    {
        if (sender != connection)
        {
            return;
        }
        bool wasConnecting = status == global::ConnectionState.Connecting;
        connection = null;
        if (wasConnecting)
        {
            ThreadPool.QueueUserWorkItem(delegate { TryNext(); });
            return;
        }
        SetStatus(global::ConnectionState.Disconnected);
        EventHandler handler = disconnected;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    private void RaiseError(string message)
    {
        DataHandler handler = error;
        if (handler != null)
        {
            DataEventArgs args = new DataEventArgs();
            args.Message = message;
            handler(this, args);
        }
    }

    // Collects the stream into records: a RecordSerializer header whose Flags is the payload length.
    private void OnData(object sender, DataReceivedArgs e)
    {
        List<RecordEnvelope> records = new List<RecordEnvelope>();
        lock (sync)
        {
            byte[] joined = new byte[pending.Length + e.Length];
            Buffer.BlockCopy(pending, 0, joined, 0, pending.Length);
            Buffer.BlockCopy(e.Payload, e.Sequence, joined, pending.Length, e.Length);
            int offset = 0;
            while (joined.Length - offset >= RecordSerializer.HeaderSize)
            {
                NativeBuffer header = RecordSerializer.ReadDescriptorAt(joined, offset);
                if (header.Flags < 0 || header.Flags > RecordSerializer.MaxRecordLength)
                {
                    offset = joined.Length;
                    break;
                }
                if (joined.Length - offset - RecordSerializer.HeaderSize < header.Flags)
                {
                    break;
                }
                RecordEnvelope envelope = new RecordEnvelope();
                envelope.Header = header;
                envelope.Payload = new byte[header.Flags];
                Buffer.BlockCopy(joined, offset + RecordSerializer.HeaderSize, envelope.Payload, 0, header.Flags);
                offset += RecordSerializer.HeaderSize + header.Flags;
                records.Add(envelope);
            }
            pending = new byte[joined.Length - offset];
            Buffer.BlockCopy(joined, offset, pending, 0, pending.Length);
        }
        foreach (RecordEnvelope envelope in records)
        {
            ProgressHandler handler = dataReceived;
            if (handler != null)
            {
                ProgressEventArgs args = new ProgressEventArgs();
                args.Progress = envelope;
                try
                {
                    handler(this, args);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }
        }
    }

    private static byte[] Id(byte[] id)
    {
        byte[] fixedId = new byte[16];
        if (id != null)
        {
            Buffer.BlockCopy(id, 0, fixedId, 0, Math.Min(16, id.Length));
        }
        return fixedId;
    }

    public bool SendRequest(byte[] source, byte[] target, MessageKind kind, object payload, PatchOption option)
    {
        SocketConnection current = connection;
        if (current == null || !IsConnected)
        {
            return false;
        }
        RecordEnvelope envelope = new RecordEnvelope();
        envelope.Payload = payload == null ? new byte[0] : BinarySerializer.Serialize(payload, option != PatchOption.None);
        envelope.Header.Header = Id(source);
        envelope.Header.Footer = Id(target);
        envelope.Header.Kind = kind;
        envelope.Header.Length = envelope.Payload.Length;
        envelope.Header.Flags = envelope.Payload.Length;
        lock (current.SendLock)
        {
            return current.Send(RecordSerializer.SerializeEnvelope(envelope));
        }
    }

    // The server that answered the registration stays the one to use.
    public void ApplyActiveServer(object sender)
    {
        addressMode = CurrentSlot;
    }

    public void OnServerValidated(object sender)
    {
        SetStatus(global::ConnectionState.ConnectedAndValidated);
    }

    public void Disconnect()
    {
        SocketConnection current;
        lock (sync)
        {
            current = connection;
            connection = null;
        }
        if (current != null)
        {
            Drop(current);
        }
        if (status != global::ConnectionState.Disconnected)
        {
            SetStatus(global::ConnectionState.Disconnected);
            EventHandler handler = disconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public void Dispose()
    {
        disposed = true;
        Disconnect();
    }
}
