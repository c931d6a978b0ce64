using System;
using System.Net;
using System.Net.Sockets;

internal class SocketConnection : global::System.IDisposable, IRelayClient {
    private static readonly byte[] fakeHandshakeHeader;
    public static readonly int BufferSize;
    static SocketConnection() {
        SocketConnection.fakeHandshakeHeader = new byte[] { 0x16, 0x03, 0x01, 0x00, 0x7b };
        SocketConnection.BufferSize = 65536;
    }
    private bool disposed = false;
    public object SendLock = new object();
    System.Net.IPEndPoint remoteEndPoint;
    private string host;
    private int port;
    private ProxyType proxyType;
    private string proxyHost;
    private int proxyPort;
    private string proxyUser;
    private string proxyPassword;
    public static ProxyType DefaultProxyType;
    public static string DefaultProxyUser;
    public static int DefaultProxyPort;
    public static string DefaultProxyCredentials;
    public static string DefaultProxyPassword;
    public static bool BypassProxy;
    private ServerMessageHandler dataReceived;
    private System.EventHandler readCompleted;
    private System.EventHandler writeCompleted;
    private System.EventHandler connected;
    private System.EventHandler disconnected;
    private DataReceivedHandler accepted;
    private TransportKind transportKind;
    private SocketOptions options;
    private int pendingStreamWrite;
    private Socket socket;
    private bool handshakeCompleted = false;
    private IAsyncResult acceptResult;
    private IAsyncResult connectResult;
    private IAsyncResult receiveResult;
    private IAsyncResult sendResult;
    private bool sending;
    private bool receiving;
    private int sendOffset;
    private int sendLength;
    private byte[] sendBuffer;
    private byte[] receiveBuffer;
    public bool IsEncrypted = false;
    protected StreamCipher Cipher = null;
    private TlsSocketStream stream = null;
    private bool active = false;
    private string name;
    private object tag = null;
    public SocketConnection(string name, Socket socket, bool active, TransportKind kind, SocketOptions options) {
        this.Initialize(name, socket, active, kind, options);
    }

    public SocketConnection(string name, SocketConnection source, bool active, TransportKind kind, SocketOptions options) {
        this.Initialize(name, source.GetSocket(), active, kind, options);
        if (kind == TransportKind.SSL) {
            this.SetStream(source.GetStream());
            this.handshakeCompleted = true;
        }
        source.SetSocket(null);
        source.SetStream(null);
    }

    public SocketConnection(string name, TransportKind kind, SocketOptions options) {
        this.SetName(name);
        this.transportKind = kind;
        this.options = options;
        if (this.transportKind == TransportKind.UDP) {
            this.SetSocket(new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp));
        }

        this.receiveBuffer = new byte[SocketConnection.BufferSize];
        this.sendBuffer = new byte[SocketConnection.BufferSize];
    }

    public virtual void AddDataReceived(ServerMessageHandler handler) {
        lock (this) {
            this.dataReceived = (ServerMessageHandler) global::System.Delegate.Combine(this.dataReceived, handler);
        }
    }

    public virtual void RemoveDataReceived(ServerMessageHandler handler) {
        lock (this) {
            this.dataReceived = (ServerMessageHandler) global::System.Delegate.Remove(this.dataReceived, handler);
        }
    }

    public virtual void AddReadCompleted(System.EventHandler handler) {
        lock (this) {
            this.readCompleted = (System.EventHandler) global::System.Delegate.Combine(this.readCompleted, handler);
        }
    }

    public virtual void RemoveReadCompleted(System.EventHandler handler) {
        lock (this) {
            this.readCompleted = (System.EventHandler) global::System.Delegate.Remove(this.readCompleted, handler);
        }
    }

    public virtual void AddWriteCompleted(System.EventHandler handler) {
        lock (this) {
            this.writeCompleted = (System.EventHandler) global::System.Delegate.Combine(this.writeCompleted, handler);
        }
    }

    public virtual void RemoveWriteCompleted(System.EventHandler handler) {
        lock (this) {
            this.writeCompleted = (System.EventHandler) global::System.Delegate.Remove(this.writeCompleted, handler);
        }
    }

    public void AddConnected(System.EventHandler handler) {
        lock (this) {
            this.connected = (System.EventHandler) global::System.Delegate.Combine(this.connected, handler);
        }
    }

    public void RemoveConnected(System.EventHandler handler) {
        lock (this) {
            this.connected = (System.EventHandler) global::System.Delegate.Remove(this.connected, handler);
        }
    }

    public void AddDisconnected(System.EventHandler handler) {
        lock (this) {
            this.disconnected = (System.EventHandler) global::System.Delegate.Combine(this.disconnected, handler);
        }
    }

    public void RemoveDisconnected(System.EventHandler handler) {
        lock (this) {
            this.disconnected = (System.EventHandler) global::System.Delegate.Remove(this.disconnected, handler);
        }
    }

    public void AddAccepted(DataReceivedHandler handler) {
        lock (this) {
            this.accepted = (DataReceivedHandler) global::System.Delegate.Combine(this.accepted, handler);
        }
    }

    public void RemoveAccepted(DataReceivedHandler handler) {
        lock (this) {
            this.accepted = (DataReceivedHandler) global::System.Delegate.Remove(this.accepted, handler);
        }
    }

    public TransportKind GetTransportKind() {
        return this.transportKind;
    }

    public SocketOptions GetOptions() {
        return this.options;
    }

    public void SetOptions(SocketOptions options) {
        this.options = options;
    }

    public TlsSocketStream GetStream() {
        return this.stream;
    }

    public void SetStream(TlsSocketStream stream) {
        this.stream = stream;
    }

    public Socket GetSocket() {
        return this.socket;
    }

    public void SetSocket(Socket socket) {
        this.socket = socket;
    }

    public bool IsActive() {
        return this.active;
    }

    public void SetActive(bool active) {
        this.active = active;
    }

    public bool IsSending() {
        return this.sending;
    }

    public bool IsReceiving() {
        return this.receiving;
    }

    public override string ToString() {
        string remote;
        try {
            remote = (this.GetRemoteEndPoint() != null) ? this.GetRemoteEndPoint().ToString() : string.Empty;
        }
        catch {
            remote = string.Empty;
        }
        string local;
        try {
            local = (this.GetLocalEndPoint() != null) ? this.GetLocalEndPoint().ToString() : string.Empty;
        }
        catch {
            local = string.Empty;
        }
        return string.Concat(new object[] {
            StringResources.GetResourceString(-1190933388),
            this.GetName(),
            StringResources.GetResourceString(-1190933412),
            local,
            StringResources.GetResourceString(-1190933464),
            remote,
            StringResources.GetResourceString(-1190933449),
            this.GetTransportKind(),
            StringResources.GetResourceString(-1190933484),
            this.GetOptions()
        });
    }

    public bool EnableEncryption(byte[] key, byte[] iv) {
        if (this.Cipher != null) {
            this.Cipher.Dispose();
        }
        this.Cipher = new StreamCipher(key, iv);
        this.IsEncrypted = true;
        return true;
    }

    public string GetName() {
        return this.name;
    }

    public void SetName(string name) {
        this.name = name;
    }

    public string GetLocalAddress() {
        if (this.GetSocket() != null) {
            string endPointText = this.GetSocket().LocalEndPoint.ToString();
            if (endPointText.IndexOf(StringResources.GetResourceString(-1190929111)) != -1) {
                return endPointText.Substring(0, endPointText.IndexOf(StringResources.GetResourceString(-1190929111)));
            }
            return endPointText;
        }
        return string.Empty;
    }

    public IPEndPoint GetRemoteEndPoint() {
        if (this.transportKind == TransportKind.UDP) {
            return this.remoteEndPoint;
        }
        return null;
    }

    public IPEndPoint GetLocalEndPoint() {
        if (this.GetSocket() != null) {
            return (IPEndPoint) this.GetSocket().LocalEndPoint;
        }
        return null;
    }

    public int GetLocalPort() {
        int localPort = 0;
        try {
            if (this.GetSocket() != null) {
                localPort = int.Parse(this.GetSocket().LocalEndPoint.ToString().Substring(this.GetSocket().LocalEndPoint.ToString().IndexOf(StringResources.GetResourceString(-1190929111)) + 1));
            }
        }
        catch (System.Exception exception) {
            if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                Logger.LogError(StringResources.GetResourceString(-1190933260));
                Logger.LogError(this.ToString());
                Logger.LogException(exception);
            }
            localPort = 0;
        }
        return localPort;
    }

    public object GetTag() {
        return this.tag;
    }

    public void SetTag(object tag) {
        this.tag = tag;
    }

    private void Initialize(string name, Socket socket, bool active, TransportKind kind, SocketOptions options) {
        this.SetName(name);
        this.SetSocket(socket);
        this.options = options;
        this.transportKind = kind;
        this.receiveBuffer = new byte[SocketConnection.BufferSize];
        this.sendBuffer = new byte[SocketConnection.BufferSize];
        this.SetActive(active);
        if ((this.options & SocketOptions.NoDelay) == SocketOptions.NoDelay) {
            this.GetSocket().SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
        }
        this.SetStream(null);
        this.handshakeCompleted = false;
    }

    public int BindRetry(int port, bool retry) {
        return this.BindEndPoint(null, port, retry);
    }

    public int BindPort(int port) {
        return this.BindEndPoint(null, port, false);
    }

    public int BindEndPoint(string address, int port, bool retry) {
        if (this.transportKind == TransportKind.UDP) {
            int bindPort = port;
            do {
                try {
                    IPEndPoint localEP = new IPEndPoint((address == null) ? IPAddress.Any : IPAddress.Parse(address), bindPort);
                    this.GetSocket().Bind(localEP);
                    return bindPort;
                }
                catch (System.Exception exception) {
                    if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                        Logger.LogError(StringResources.GetResourceString(-1190933337) + address + StringResources.GetResourceString(-1190929111) + port);
                        Logger.LogError(this.ToString());
                        Logger.LogException(exception);
                    }
                }
                if (!retry) {
                    break;
                }
                bindPort++;
            } while (bindPort <= port + 10);
            return 0;
        }

        return 0;
    }

    public virtual void Reconnect() {
        this.ConnectWithSettings(this.host, this.port, this.proxyType, this.proxyHost, this.proxyPort, this.proxyUser, this.proxyPassword);
    }

    public virtual void ConnectToEndPoint(IPEndPoint endPoint) {
        string endPointText = endPoint.ToString();
        string address = IpAddressTools.TrimAfterFirstSeparator(endPointText);
        string portText = endPointText.Substring(address.Length + 1);
        this.ConnectToHost(address, int.Parse(portText));
    }

    public virtual void ConnectToHost(string host, int port) {
        this.ConnectWithSettings(host, port, SocketConnection.DefaultProxyType, SocketConnection.DefaultProxyUser, SocketConnection.DefaultProxyPort, SocketConnection.DefaultProxyCredentials, SocketConnection.DefaultProxyPassword);
    }

    public virtual void ConnectViaProxy(string host, int port, ProxyType proxyType) {
        this.ConnectWithSettings(host, port, proxyType, SocketConnection.DefaultProxyUser, SocketConnection.DefaultProxyPort, SocketConnection.DefaultProxyCredentials, SocketConnection.DefaultProxyPassword);
    }

    public virtual void ConnectWithSettings(string host, int port, ProxyType proxyType, string proxyHost, int proxyPort, string proxyUser, string proxyPassword) {
        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
            Logger.LogInfo(StringResources.GetResourceString(-1190933361) + this.ToString());
        }
        this.host = host;
        this.port = port;
        this.proxyType = proxyType;
        this.proxyHost = proxyHost;
        this.proxyPort = proxyPort;
        this.proxyUser = proxyUser;
        this.proxyPassword = proxyPassword;
        IPEndPoint remoteEP = null;
        if (this.transportKind == TransportKind.UDP || SocketConnection.BypassProxy) {
            this.proxyType = ProxyType.None;
        }
        else if (this.proxyType == default(ProxyType)) {
            this.proxyType = ProxyType.None;
        }
        if (this.proxyType == ProxyType.None) {
            if (IpAddressTools.IsValidIpv4(host)) {
                remoteEP = new IPEndPoint(IPAddress.Parse(host), port);
            }
            else {
                Logger.LogInfo(StringResources.GetResourceString(-1190933348) + host);
                IPHostEntry hostEntry = null;
                try {
                    hostEntry = DnsResolver.GetHostEntry(host);
                }
                catch (System.Exception exception) {
                    Logger.LogError(StringResources.GetResourceString(-1190933137) + exception.Message);
                    this.Close();
                    return;
                }
                Logger.LogInfo(StringResources.GetResourceString(-1190933135) + hostEntry.AddressList[0].ToString());
                remoteEP = new IPEndPoint(hostEntry.AddressList[0], port);
            }
            if (AddressFilter.Instance().IsUbiquityRouter()) {
                AddressFilter.Instance().IsAddressInPrimaryNetwork(remoteEP.Address);
            }
        }
        if (this.transportKind == TransportKind.UDP) {
            this.remoteEndPoint = remoteEP;
            this.GetSocket().Connect(remoteEP);
            this.OnConnected();
            return;
        }

        try {
            if (this.GetSocket() != null) {
                this.Close();
            }
            this.handshakeCompleted = false;
            if (this.proxyType != ProxyType.HTTP) {
                this.SetSocket(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
            }
            if (this.proxyType == ProxyType.HTTP) {
                HostCredentials credentials = default(HostCredentials);
                credentials.Host = this.host;
                credentials.Port = this.port;
                credentials.Realm = this.proxyHost;
                credentials.Timeout = this.proxyPort;
                credentials.UserName = StringResources.GetResourceString(-1190933183);
                int separatorIndex = this.proxyUser.IndexOf(StringResources.GetResourceString(-1190933157));
                if (separatorIndex == -1) {
                    credentials.Password = this.proxyUser;
                }
                else {
                    credentials.Nonce = this.proxyUser.Substring(0, separatorIndex);
                    credentials.Password = this.proxyUser.Substring(separatorIndex + 1);
                }
                credentials.Email = this.proxyPassword;
                ServerConnector connector = new ServerConnector(credentials);
                this.SetSocket(connector.Connect());
                if (AddressFilter.Instance().IsUbiquityRouter()) {
                    AddressFilter.Instance().IsInPrimaryNetwork(this.proxyHost);
                }
                if (this.GetSocket() == null) {
                    this.Close();
                    return;
                }
            }
            else if (this.proxyType == ProxyType.SOCKS5) {
                if (AddressFilter.Instance().IsUbiquityRouter()) {
                    AddressFilter.Instance().IsInPrimaryNetwork(this.proxyHost);
                }
                Socks5Client.Connect(this.GetSocket(), proxyHost, proxyPort, host, (ushort)port, proxyUser, proxyPassword);
            }
            if ((this.options & SocketOptions.NoDelay) == SocketOptions.NoDelay) {
                this.GetSocket().SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
            }
            this.GetSocket().SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
            if (this.proxyType == ProxyType.None) {
                this.connectResult = this.GetSocket().BeginConnect(remoteEP, new AsyncCallback(this.ConnectCallback), this.GetSocket());
            }
            else {
                ManualAsyncResult manualResult = new ManualAsyncResult();
                manualResult.SetAsyncState(this.GetSocket());
                manualResult.SetCompletedSynchronously(true);
                this.connectResult = manualResult;
                this.FinishConnect(manualResult);
            }
        }
        catch (System.Exception exception) {
            this.HandleError(exception);
        }
    }

    private void FinishConnect(IAsyncResult result) {
        this.CompleteConnect(result, false);
    }

    private void ConnectCallback(IAsyncResult result) {
        this.CompleteConnect(result, true);
    }

    protected virtual void OnConnected() {
        this.SetActive(true);
        if (this.connected != null) {
            this.connected(this, EventArgs.Empty);
        }
        if ((this.options & SocketOptions.ContinuousReceive) == SocketOptions.ContinuousReceive) {
            this.BeginReceive();
        }
    }

    private void HandshakeCallback(IAsyncResult result) {
        try {
            this.GetStream().EndRequest(result);
            if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                Logger.LogInfo(StringResources.GetResourceString(-1190933165) + this.GetStream().GetSessionInfo().ToString() + StringResources.GetResourceString(-1190930903) + this.GetStream().IsSendFinished());
            }
            if ((this.options & SocketOptions.SSLSessionCaching) > SocketOptions.None) {
                this.GetStream().Dispose();
                this.SetStream(null);
            }
            this.handshakeCompleted = true;
            this.OnConnected();
        }
        catch (System.Exception exception) {
            Logger.LogError(StringResources.GetResourceString(-1190933216));
            this.HandleError(exception);
        }
    }

    private void CompleteConnect(IAsyncResult result, bool endConnect) {
        try {
            if (result.CompletedSynchronously || result.AsyncState == this.GetSocket()) {
                if (this.GetSocket() != null) {
                    Socket connectingSocket = (Socket) result.AsyncState;
                    if (endConnect) {
                        connectingSocket.EndConnect(result);
                    }
                    if (connectingSocket != this.GetSocket()) {
                        return;
                    }
                    if (this.transportKind == TransportKind.SSL || (this.options & SocketOptions.SSLSessionCaching) > SocketOptions.None) {
                        if ((this.options & SocketOptions.SSLFakeBytes) == SocketOptions.SSLFakeBytes) {
                            byte[] fakeBytes = new byte[128];
                            new Random().NextBytes(fakeBytes);
                            this.GetSocket().Send(SocketConnection.fakeHandshakeHeader, SocketFlags.None);
                            this.GetSocket().Send(fakeBytes, 128 - SocketConnection.fakeHandshakeHeader.Length, SocketFlags.None);
                            this.GetSocket().Receive(fakeBytes, 128, SocketFlags.None);
                        }
                        if (this.GetSocket() == null) {
                            return;
                        }
                        this.SetStream(new TlsSocketStream(this.GetSocket(), false));
                        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                            Logger.LogInfo(StringResources.GetResourceString(-1190933221));
                        }
                        this.GetStream().BeginRequest(this.host, new AsyncCallback(this.HandshakeCallback), null);
                    }
                    else {
                        this.OnConnected();
                    }
                }
            }
        }
        catch (System.Exception exception) {
            Logger.LogError(StringResources.GetResourceString(-1190932993) + this.ToString());
            if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                Logger.LogException(exception);
            }
            this.Close();
        }
    }

    public virtual bool SendToEndPoint(byte[] buffer, int offset, int count, IPEndPoint endPoint) {
        if (this.GetSocket() == null) {
            return false;
        }
        try {
            if (this.IsEncrypted) {
                byte[] encrypted = this.Cipher.Encrypt(buffer, offset, count);
                this.GetSocket().SendTo(encrypted, 0, encrypted.Length, SocketFlags.None, endPoint);
            }
            else {
                this.GetSocket().SendTo(buffer, offset, count, SocketFlags.None, endPoint);
            }
        }
        catch (System.Exception exception) {
            if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                string description = this.ToString();
                Logger.LogError(description);
                Logger.LogException(exception);
            }
        }
        return true;
    }

    public virtual bool Send(byte[] buffer) {
        return this.SendBytes(buffer, 0, buffer.Length);
    }

    public virtual bool SendBytes(byte[] buffer, int offset, int count) {
        if (this.GetTransportKind() == TransportKind.UDP) {
            this.SendToEndPoint(buffer, offset, count, this.remoteEndPoint);
            return true;
        }
        if (this.sending) {
            return false;
        }
        if (!this.IsActive()) {
            return false;
        }
        this.sending = true;
        if (count > this.sendBuffer.Length) {
            this.sendBuffer = new byte[count];
        }
        System.Buffer.BlockCopy(buffer, offset, this.sendBuffer, 0, count);
        this.sendOffset = 0;
        this.sendLength = count;
        try {
            if (this.GetStream() != null) {
                this.pendingStreamWrite = this.sendLength - this.sendOffset;
                this.sendResult = this.GetStream().BeginWriteData(this.sendBuffer, this.sendOffset, this.sendLength - this.sendOffset, new AsyncCallback(this.SendCallback), this.GetStream());
            }
            else {
                this.sendResult = this.GetSocket().BeginSend(this.sendBuffer, this.sendOffset, this.sendLength - this.sendOffset, SocketFlags.None, new AsyncCallback(this.SendCallback), this.GetSocket());
            }
        }
        catch (System.Exception exception) {
            if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                Logger.LogError(this.ToString());
                Logger.LogException(exception);
            }
            this.sending = false;
            return false;
        }
        return true;
    }

    protected virtual void OnWriteCompleted() {
        if (this.writeCompleted != null) {
            this.writeCompleted(this, EventArgs.Empty);
        }
    }

    private void HandleError(System.Exception exception) {
        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
            Logger.LogError(this.ToString());
            Logger.LogException(exception);
        }
        this.Close();
    }

    private void SendCallback(IAsyncResult result) {
        try {
            if (this.GetSocket() == null) {
                return;
            }
            if (result.AsyncState is Socket) {
                Socket sendingSocket = (Socket) result.AsyncState;
                if (sendingSocket != this.GetSocket()) {
                    try {
                        sendingSocket.EndSend(result);
                    }
                    catch (System.Exception exception) {
                        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                            Logger.LogError(this.ToString());
                            Logger.LogException(exception);
                        }
                    }
                    return;
                }
            }
            else {
                TlsSocketStream sendingStream = (TlsSocketStream) result.AsyncState;
                if (sendingStream != this.GetStream()) {
                    try {
                        sendingStream.EndWriteData(result);
                        return;
                    }
                    catch (System.Exception exception) {
                        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                            Logger.LogError(this.ToString());
                            Logger.LogException(exception);
                        }
                        return;
                    }
                }
            }
            if (!this.GetSocket().Connected) {
                return;
            }
            int sent = 0;
            if (this.GetStream() != null) {
                sent = this.pendingStreamWrite;
                this.GetStream().EndWriteData(result);
            }
            else {
                sent = this.GetSocket().EndSend(result);
            }
            if (sent == 0) {
                this.Close();
            }
            else {
                this.sendOffset += sent;
                if (this.sendOffset < this.sendLength) {
                    if (this.GetStream() != null) {
                        this.pendingStreamWrite = this.sendLength - this.sendOffset;
                        this.sendResult = this.GetStream().BeginWriteData(this.sendBuffer, this.sendOffset, this.sendLength - this.sendOffset, new AsyncCallback(this.SendCallback), this.GetStream());
                    }
                    else {
                        this.sendResult = this.GetSocket().BeginSend(this.sendBuffer, this.sendOffset, this.sendLength - this.sendOffset, SocketFlags.None, new AsyncCallback(this.SendCallback), this.GetSocket());
                    }
                }
                else {
                    object sendLock = this.SendLock;
                    lock (sendLock) {
                        this.sending = false;
                        this.OnWriteCompleted();
                    }
                }
            }
        }
        catch (System.Exception exception) {
            this.HandleError(exception);
        }
    }

    public int Listen(int startPort, bool retry) {
        if (this.GetSocket() != null) {
            this.Close();
        }
        this.SetSocket(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
        this.GetSocket().SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
        int listenPort = startPort;
        bool bound = false;
        while (!bound) {
            bound = true;
            try {
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, listenPort);
                this.GetSocket().Bind(localEP);
                this.GetSocket().Listen(1000);
            }
            catch (System.Exception exception) {
                if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                    Logger.LogError(this.ToString());
                    Logger.LogException(exception);
                }
                bound = false;
            }
            if (!bound) {
                if (!retry) {
                    return 0;
                }
                listenPort++;
                if (listenPort > startPort + 10) {
                    return 0;
                }
            }
        }
        this.acceptResult = this.GetSocket().BeginAccept(new AsyncCallback(this.AcceptCallback), this.GetSocket());
        return listenPort;
    }

    private void AcceptCallback(IAsyncResult result) {
        Socket listeningSocket = (Socket) result.AsyncState;
        if (listeningSocket != this.GetSocket()) {
            try {
                listeningSocket.EndAccept(result);
            }
            catch (System.Exception exception) {
                if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                    Logger.LogError(this.ToString());
                    Logger.LogException(exception);
                }
            }
            return;
        }
        if (this.GetSocket() != null) {
            if (this.acceptResult != result) {
                return;
            }
            this.handshakeCompleted = (this.transportKind != TransportKind.SSL);
            try {
                Socket acceptedSocket = this.GetSocket().EndAccept(result);
                if (this.accepted != null) {
                    ClientAcceptedEventArgs args = new ClientAcceptedEventArgs();
                    args.AcceptedSocket = acceptedSocket;
                    this.accepted(this, args);
                }
                this.acceptResult = this.GetSocket().BeginAccept(new AsyncCallback(this.AcceptCallback), this.GetSocket());
            }
            catch (SocketException socketException) {
                this.HandleError(socketException);
            }
            catch (ObjectDisposedException disposedException) {
                this.HandleError(disposedException);
            }
        }
    }

    public virtual bool BeginReceive() {
        if (this.receiving) {
            return false;
        }
        this.receiving = true;
        if (this.transportKind == TransportKind.UDP) {
            EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            this.receiveResult = this.socket.BeginReceiveFrom(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, ref endPoint, new AsyncCallback(this.ReceiveCallback), this.GetSocket());
        }
        else if (this.GetStream() != null) {
            this.receiveResult = this.GetStream().BeginReadData(this.receiveBuffer, 0, this.receiveBuffer.Length, new AsyncCallback(this.ReceiveCallback), this.GetStream());
        }
        else {
            this.receiveResult = this.socket.BeginReceive(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, new AsyncCallback(this.ReceiveCallback), this.GetSocket());
        }
        return true;
    }

    protected virtual void OnReceiveData(byte[] buffer, int offset, int count, IPEndPoint from) {
        if (count > 0) {
            byte[] data = null;
            int dataOffset = 0;
            int dataLength = 0;
            bool decoded = true;
            if (this.IsEncrypted) {
                byte[] decrypted = null;
                try {
                    decrypted = this.Cipher.Decrypt(buffer, offset, count);
                    data = decrypted;
                    dataOffset = 0;
                    dataLength = decrypted.Length;
                }
                catch (System.Exception exception) {
                    Logger.LogException(exception);
                    decoded = false;
                }
            }
            else {
                data = buffer;
                dataOffset = offset;
                dataLength = count;
            }
            if (decoded) {
                this.remoteEndPoint = from;
                this.RaiseDataReceived(data, dataOffset, dataLength);
            }
        }
        if ((this.options & SocketOptions.ContinuousReceive) == SocketOptions.ContinuousReceive) {
            this.BeginReceive();
        }
    }

    protected void RaiseDataReceived(byte[] buffer, int offset, int count) {
        try {
            if (this.dataReceived != null) {
                this.dataReceived(this, new DataReceivedArgs {
                    Sequence = offset,
                    Payload = buffer,
                    Length = count
                });
            }
        }
        catch (System.Exception exception) {
            Logger.LogException(exception);
        }
    }

    private void ReceiveCallback(IAsyncResult result) {
        try {
            if (this.GetSocket() == null) {
                return;
            }
            EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            if (result.AsyncState is Socket) {
                Socket receivingSocket = (Socket) result.AsyncState;
                if (receivingSocket != this.GetSocket()) {
                    try {
                        if (this.transportKind == TransportKind.UDP) {
                            EndPoint staleEndPoint = new IPEndPoint(IPAddress.Any, 0);
                            receivingSocket.EndReceiveFrom(result, ref staleEndPoint);
                        }
                        else {
                            receivingSocket.EndReceive(result);
                        }
                    }
                    catch (System.Exception exception) {
                        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                            Logger.LogError(this.ToString());
                            Logger.LogException(exception);
                        }
                    }
                    return;
                }
            }
            else {
                TlsSocketStream receivingStream = (TlsSocketStream) result.AsyncState;
                if (receivingStream != this.GetStream()) {
                    try {
                        receivingStream.EndReadData(result);
                    }
                    catch (System.Exception exception) {
                        if ((this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
                            Logger.LogError(this.ToString());
                            Logger.LogException(exception);
                        }
                    }
                    return;
                }
            }
            if (this.transportKind != TransportKind.UDP && !this.GetSocket().Connected) {
                return;
            }
            int received = 0;
            if (this.GetStream() != null) {
                received = this.GetStream().EndReadData(result);
            }
            else if (this.transportKind == TransportKind.UDP) {
                received = this.GetSocket().EndReceiveFrom(result, ref endPoint);
            }
            else {
                received = this.GetSocket().EndReceive(result);
            }
            if (this.transportKind != TransportKind.UDP && received == 0) {
                this.Close();
                return;
            }
            this.receiving = false;
            this.OnReceiveData(this.receiveBuffer, 0, received, (IPEndPoint) endPoint);
            if (this.readCompleted != null) {
                this.readCompleted(this, null);
            }
        }
        catch (System.Exception exception) {
            this.HandleError(exception);
        }
    }

    public virtual void Disconnect() {
        if (this.GetSocket() != null && (this.GetOptions() & SocketOptions.VerboseLogs) == SocketOptions.VerboseLogs) {
            Logger.LogInfo(StringResources.GetResourceString(-1190933037));
            Logger.LogInfo(this.ToString());
        }
        this.handshakeCompleted = false;
        this.receiving = false;
        this.sending = false;
        if (this.GetStream() != null) {
            this.GetStream().Dispose();
        }
        this.SetStream(null);
        if (this.Cipher != null) {
            this.Cipher.Dispose();
            this.Cipher = null;
        }
        bool hadSocket = this.GetSocket() != null;
        if (this.socket != null) {
            IpAddressTools.CloseSocket(ref this.socket);
        }
        if (hadSocket && this.disconnected != null) {
            this.disconnected(this, EventArgs.Empty);
        }
        this.SetActive(false);
    }

    public void Close() {
        this.Disconnect();
    }

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
        if (!this.disposed) {
            if (disposing) {
                this.Disconnect();
            }
        }
        this.disposed = true;
    }
}
