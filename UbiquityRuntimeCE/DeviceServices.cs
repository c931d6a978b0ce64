using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// A supervisor's command for a device service: start or stop the server at Address, with its serial settings.
[Marker]
internal struct ServerConfig
{
    [FieldOrder(0)] public CommandKind Command;
    [FieldOrder(1)] public string Address;
    [FieldOrder(2)] public int DataMode;
    [FieldOrder(3)] public string SerialPort;
    [FieldOrder(4)] public int SerialBaudRate;
    [FieldOrder(5)] public int SerialDataBits;
    [FieldOrder(6)] public int SerialReadTimeout;
    [FieldOrder(7)] public int SerialParity;
    [FieldOrder(8)] public int SerialStopBits;
    [FieldOrder(9)] public int SerialHandshake;
}

internal enum HandshakeMode : int { None = 0, XOnXOff = 1, RequestToSend = 2, RequestToSendXOnXOff = 3 }
internal enum ServerStartResult : int { Success = 0, ServerAlreadyRunning = 1, PortInUse = 2, CreateConnectionFailed = 3 }
internal enum ControllerState : int { Pending = 0, Completed = 1, Aborted = 2 }

// Address is "port" (a TCP server on this machine bridging to the serial port) or "port:host:port"
// (a TCP server on this machine bridging to that host).
internal sealed class ServerConnectionOptions
{
    public ConnectionRole Mode;
    public string Address;
    public int TimeoutMillisec;
    public DataMode DataMode;
    public string SerialPort;
    public int SerialBaudRate;
    public int SerialDataBits;
    public int SerialReadTimeout;
    public Parity SerialParity;
    public StopBits SerialStopBits;
    public HandshakeMode SerialHandshake;
    public int IPAddressRule;
    public int NotifyPort;
}

// A start or stop request to the service manager and its outcome.
internal sealed class StatusEventArgs : EventArgs
{
    private EventHandler<StatusEventArgs> stateChanged;
    private ServerConnectionOptions settings;
    private object tag;
    private ControllerState mode;
    private ServerStartResult result;
    private ServiceState state = ServiceState.Stopped;

    public void AddStateChangedHandler(EventHandler<StatusEventArgs> handler) { stateChanged += handler; }
    public ServerConnectionOptions GetSettings() { return settings; }
    public void SetSettings(ServerConnectionOptions value) { settings = value; }
    public object GetTag() { return tag; }
    public void SetTag(object value) { tag = value; }
    public ControllerState GetMode() { return mode; }
    public ServerStartResult GetResult() { return result; }
    public ServiceState GetState() { return state; }

    internal void Complete(ControllerState newMode, ServerStartResult newResult, ServiceState newState)
    {
        mode = newMode;
        result = newResult;
        state = newState;
        if (stateChanged != null)
        {
            stateChanged(this, this);
        }
    }
}

// The device services that run on this machine: each a TCP listener bridging its clients to a host or serial port.
internal sealed class ServiceManagerAccess
{
    private sealed class Bridge
    {
        public TcpListener Listener;
        public ServerConnectionOptions Options;
    }

    private static readonly ServiceManagerAccess instance = new ServiceManagerAccess();
    private readonly Dictionary<string, Bridge> running = new Dictionary<string, Bridge>();

    public static ServiceManagerAccess GetInstance() { return instance; }

    public void Refresh()
    {
        lock (running)
        {
            ServiceRegistry.SetRunning(running.Count);
        }
    }

    public bool StartServer(StatusEventArgs request)
    {
        ServerConnectionOptions options = request.GetSettings();
        string[] parts = (options.Address ?? string.Empty).Split(':');
        int port;
        if (!int.TryParse(parts[0], out port) || port <= 0 || port > 65535)
        {
            request.Complete(ControllerState.Completed, ServerStartResult.CreateConnectionFailed, ServiceState.Stopped);
            return true;
        }
        lock (running)
        {
            if (running.ContainsKey(options.Address))
            {
                request.SetTag(running[options.Address]);
                request.Complete(ControllerState.Completed, ServerStartResult.ServerAlreadyRunning, ServiceState.Running);
                return true;
            }
            if (parts.Length == 1 && Array.IndexOf(SerialPort.GetPortNames(), options.SerialPort) == -1 && !System.IO.File.Exists(options.SerialPort ?? string.Empty))
            {
                request.Complete(ControllerState.Completed, ServerStartResult.CreateConnectionFailed, ServiceState.Stopped);
                return true;
            }
            Bridge bridge = new Bridge();
            bridge.Options = options;
            bridge.Listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                bridge.Listener.Start();
            }
            catch (SocketException)
            {
                request.Complete(ControllerState.Completed, ServerStartResult.PortInUse, ServiceState.Stopped);
                return true;
            }
            running[options.Address] = bridge;
            ServiceRegistry.SetRunning(running.Count);
            request.SetTag(bridge);
            Thread accept = new Thread(delegate () { Accept(bridge, parts); });
            accept.IsBackground = true;
            accept.Start();
        }
        request.Complete(ControllerState.Completed, ServerStartResult.Success, ServiceState.Running);
        return true;
    }

    private static void Accept(Bridge bridge, string[] parts)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = bridge.Listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            try
            {
                if (parts.Length == 3)
                {
                    TcpClient target = new TcpClient(parts[1], int.Parse(parts[2]));
                    Pump(client.GetStream(), target.GetStream());
                    Pump(target.GetStream(), client.GetStream());
                }
                else if (Array.IndexOf(SerialPort.GetPortNames(), bridge.Options.SerialPort) == -1)
                {
                    // no such serial port here: a terminal device file (one end of a socat pty pair) stands in for it
                    System.IO.FileStream line = new System.IO.FileStream(bridge.Options.SerialPort, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 1);
                    Pump(client.GetStream(), line);
                    Pump(line, client.GetStream());
                }
                else
                {
                    SerialPort serial = new SerialPort(bridge.Options.SerialPort, bridge.Options.SerialBaudRate, bridge.Options.SerialParity,
                        bridge.Options.SerialDataBits, bridge.Options.SerialStopBits);
                    serial.Open();
                    Pump(client.GetStream(), serial.BaseStream);
                    Pump(serial.BaseStream, client.GetStream());
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                client.Close();
            }
        }
    }

    private static void Pump(System.IO.Stream from, System.IO.Stream to)
    {
        Thread pump = new Thread(delegate ()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, count);
                }
            }
            catch (Exception)
            {
            }
            to.Close();
        });
        pump.IsBackground = true;
        pump.Start();
    }

    public bool StopServer(StatusEventArgs request)
    {
        Bridge bridge = request.GetTag() as Bridge;
        if (bridge == null)
        {
            return false;
        }
        lock (running)
        {
            bridge.Listener.Stop();
            running.Remove(bridge.Options.Address);
            ServiceRegistry.SetRunning(running.Count);
        }
        request.Complete(ControllerState.Completed, ServerStartResult.Success, ServiceState.Stopped);
        return true;
    }

    public void StopAll()
    {
        lock (running)
        {
            foreach (Bridge bridge in running.Values)
            {
                bridge.Listener.Stop();
            }
            running.Clear();
            ServiceRegistry.SetRunning(0);
        }
    }
}

// The device services this machine offers to supervisors (settings "DeviceServices", names separated by ';').
internal static class ServiceRegistry
{
    private static int runningCount;

    internal static void SetRunning(int count) { runningCount = count; }

    public static bool IsServiceRunning()
    {
        return GetServiceNames().Count > 0;
    }

    public static List<string> GetServiceNames()
    {
        List<string> names = new List<string>();
        foreach (string name in SettingsStore.GetInstance().GetStringSetting("DeviceServices", string.Empty).Split(';'))
        {
            if (name.Length != 0) names.Add(name);
        }
        return names;
    }
}
