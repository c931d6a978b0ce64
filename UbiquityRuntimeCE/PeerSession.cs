using System;
using System.Collections.Generic;

// One supervisor connected to the device through the server: its id, name and endpoint, the rights it has,
// the relay state the session logic reads, keep-alives, and the device services it starts.
internal sealed class PeerSession : IDisposable
{
    internal sealed class RelayState
    {
        public int LastSequence;
        public bool IsActive;
    }

    public static int StaleAfter = 30000;
    public static int KeepAliveEvery = 10000;

    public readonly RelayState Relay = new RelayState();
    private readonly SupportClient client;
    private readonly byte[] deviceId;
    private readonly int serverInstance;
    private ConnectionFlags flags;
    private PeerSessionState state = PeerSessionState.Pending;
    private string endpoint = string.Empty;
    private string sessionName = string.Empty;
    private int lastHeard = Environment.TickCount;
    private int lastSent = Environment.TickCount;
    private bool disposed;
    private ConnectionController controller;

    public PeerSession(SupportClient client, byte[] deviceId, int serverInstance, ConnectionFlags flags)
    {
        this.client = client;
        this.deviceId = deviceId;
        this.serverInstance = serverInstance;
        this.flags = flags;
        controller = new ConnectionController(this, client);
    }

    public byte[] GetDeviceId() { return deviceId; }
    public string GetEndpoint() { return endpoint; }
    public void SetEndpoint(string value) { endpoint = value ?? string.Empty; }
    public string GetSessionName() { return sessionName; }
    public void SetSessionName(string value) { sessionName = value ?? string.Empty; }
    public ConnectionFlags GetFlags() { return flags; }
    public void SetFlags(ConnectionFlags value) { flags = value; }
    public PeerSessionState GetState() { return state; }
    public void SetState(PeerSessionState value) { state = value; }
    public bool IsDisposed() { return disposed; }

    // A right that the old flags gave and the new ones take away.
    public bool MatchesFlags(ConnectionFlags oldFlags, ConnectionFlags flag)
    {
        return (oldFlags & flag) != 0 && (flags & flag) == 0;
    }

    // Nothing heard from the supervisor for StaleAfter milliseconds.
    public bool IsStale()
    {
        return Environment.TickCount - lastHeard > StaleAfter;
    }

    public void SendKeepAliveIfDue()
    {
        if (!disposed && Environment.TickCount - lastSent > KeepAliveEvery)
        {
            SendNotification(MessageKind.KeepAlive, null);
        }
    }

    public void SendMessage(MessageKind kind, object payload, PatchFlag flag)
    {
        lastSent = Environment.TickCount;
        client.SendMessage(deviceId, kind, payload, flag == PatchFlag.Compress ? PatchOption.Compress : PatchOption.None);
    }

    public void SendNotification(MessageKind kind, object payload)
    {
        SendMessage(kind, payload, PatchFlag.None);
    }

    // The messages of this supervisor: keep-alives, its connection state, service commands.
    public bool HandleMessage(object sender, ProgressEventArgs args)
    {
        RecordEnvelope envelope = args.Progress;
        lastHeard = Environment.TickCount;
        switch (envelope.Header.Kind)
        {
            case MessageKind.KeepAlive:
                return true;
            case MessageKind.ServerCommand:
                if (state == PeerSessionState.Connected)
                {
                    controller.HandleCommand(BinarySerializer.Deserialize<ServerConfig>(envelope.Payload));
                }
                return true;
            case MessageKind.ConnectReply:
            {
                ConnectionStatus status = BinarySerializer.Deserialize<ConnectionStatus>(envelope.Payload);
                client.UpdateSessionSettings(this, status);
                return true;
            }
            default:
                return false;
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        Relay.IsActive = false;
        controller.Reset(false);
    }
}

internal sealed partial class SupportClient
{
    void RemoveSession(byte[] id)
    {
        lock (Sessions)
        {
            Sessions.Remove(id);
        }
    }
}

// The guard of the device's transport: the machine key that secure sessions use.
internal abstract class Guard : IDisposable
{
    public abstract bool HasMachineKey();
    public abstract void ValidateAndActivate();
    public abstract void Dispose();
}

internal sealed class ProtectedSession : Guard
{
    private readonly SupportClient client;
    private byte[] machineKey;

    public ProtectedSession(SupportClient client)
    {
        this.client = client;
        ValidateAndActivate();
    }

    public override bool HasMachineKey()
    {
        return machineKey != null;
    }

    // The key is derived from the device's hardware id; without one there is no key.
    public override void ValidateAndActivate()
    {
        machineKey = client.HWID == null ? null : KeyDerivation.DeriveKey(BitConverter.ToString(client.HWID));
    }

    public override void Dispose()
    {
        machineKey = null;
    }
}

// The device services that sessions started; disposing it stops them.
internal sealed class DeviceRegistry : IDisposable
{
    private readonly SupportClient client;
    private readonly Guard guard;

    public DeviceRegistry(SupportClient client, Guard guard)
    {
        this.client = client;
        this.guard = guard;
    }

    public void Dispose()
    {
        ServiceManagerAccess.GetInstance().StopAll();
    }
}

// The connection log of the sessions (what supervisors did), kept when the server enables it.
internal sealed class OperationLog
{
    private readonly SupportClient client;

    public OperationLog(SupportClient client)
    {
        this.client = client;
    }

    private void Write(string level, PeerSession session, string text)
    {
        if (client.ConnectionLogEnabled)
        {
            Logger.LogInfo(level + " " + session.GetSessionName() + "@" + session.GetEndpoint() + ": " + text);
        }
    }

    public void AppendInfoLine(PeerSession session, string text) { Write("start", session, text); }
    public void AppendErrorLine(PeerSession session, string text) { Write("stop", session, text); }
    public void LogRename(PeerSession session, string alias, string text) { Write("rename", session, alias + " " + text); }
}

// Reconnects a device whose link dropped without a user's Disconnect.
internal sealed class ConnectionWatcher : IDisposable
{
    private readonly Scheduler.TimerHandle timer;
    private readonly SupportClient client;

    public ConnectionWatcher(SupportClient client, ConnectionManager manager)
    {
        this.client = client;
        timer = client.TimerPool.AddRecurring(delegate
        {
            if (manager.ConnectionStatus == global::ConnectionState.Failed)
            {
                client.ConnectToServer();
            }
        }, 60000);
    }

    public void Dispose()
    {
        client.TimerPool.Cancel(timer);
    }
}

// Passes the router's bus messages to SupportClient.
internal sealed class MessageRouter
{
    private readonly SupportClient client;

    public MessageRouter(SupportClient client)
    {
        this.client = client;
    }
}

internal interface IChannelProvider
{
}

internal interface IValueSource<T>
{
    bool MoveNext();
    T GetCurrent();
    void Initialize();
}
