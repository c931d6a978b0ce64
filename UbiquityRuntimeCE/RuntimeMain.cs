using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

//the principal runtime class, singleton instance

internal sealed partial class SupportClient : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// The _instance singleton instance of the runtime connector.
    /// </summary>
    static SupportClient _instance;

    // we need a sync object because the static singleton is initialized only once.
    static object _instanceLock = new object();

    public static PlatformKind Platform = PlatformKind.GenericPlatform;

    public HostState ConnectPolicy;
    public byte[] ServerBlob;
    public Dictionary<byte[], PeerSession> Sessions;
    public SessionHandle SessionState;
    public int SequenceNumber;
    public int ConnectionState;
    public TypedHandler Dispatcher;
    public int LastSyncTicks;
    public int LastSyncRevision;
    public uint ConnectionFlags = 2u;
    public SampleSource ClockSource;
    public bool RouterConnectRequested;
    public FilterDriverInstaller DeviceSettings;
    public DeviceRegistry ServiceHost;
    public LicenseChecker LicenseManager;
    public Guard ClientTransport;
    public NetworkMonitor NetworkInfo;
    public HardwareProbe HardwareMonitor;
    public bool IsReady;
    public LicenseCode GatewayKind;
    public DeviceInfo.BoardType BoardKind;
    public DeviceInfo.ChassisType ChassisKind;
    public int MessageLimit = 10000;
    public int AgentVersion;
    public int AgentBuild;
    public Scheduler TimerPool = new Scheduler();

    bool _connectRequested;
    ConnectionWatcher _connectionWatcher;
    DeviceInfo _deviceInfo;
    bool _supportWingmanAssistance;
    Hashtable _packetHandlers;
    PendingState _pendingState;
    object _sessionLock = new object();
    int _baseInterval = 10000;
    string _exportPath = string.Empty;
    MessageRouter _messageRouter;
    string _serverText;
    StateChangedHandler _sessionChanged;
    StatusChangedHandler _statsChanged;
    ProgressHandler _messageReceived;
    SystemFamily _systemFamily;
    object _flagsLock = new object();
    RouterLedState _ledState = RouterLedState.Unknown;
    int _lastPollTick;
    bool _exitPolling;
    Scheduler.TimerHandle _connectTimer;
    Scheduler.TimerHandle _supportTimer;
    Scheduler.TimerHandle _serviceTimer;

    /// <summary>
    /// Gets the unique instance, created on first use.
    /// </summary>
    /// <value>The unique instance.</value>
    public static SupportClient Instance
    {
        get
        {
            //check if _instance has been created
            if (_instance == null)
            {
                //create inner object of the singleton
                lock (_instanceLock) //lock for initializing
                {
                    //DCS for initializing
                    if (_instance == null)
                    {
                        SupportClient instance = new SupportClient();
                        _instance = instance;
                    }
                }
            }

            return _instance;
        }
    }

    #region NotifyPropertyChanged
    event PropertyChangedEventHandler _propertyChanged;
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            lock (this)
            {
                _propertyChanged += value;
            }
        }
        remove
        {
            lock (this)
            {
                _propertyChanged -= value;
            }
        }
    }

    protected void RaisePropertyChanged(String propertyName)
    {
        PropertyChangedEventHandler handler = _propertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion

    /// <summary>
    /// Gets or sets the account log manager.
    /// </summary>
    /// <value>The account log manager.</value>
    public OperationLog OperationLog { get; set; }

    /// <summary>
    /// Gets or sets the server conn.
    /// </summary>
    /// <value>The server conn.</value>
    public ConnectionManager ServerConn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [connection log enabled].
    /// </summary>
    /// <value><c>true</c> if [connection log enabled]; otherwise, <c>false</c>.</value>
    public bool ConnectionLogEnabled { get; set; }

    public LicenseType LicenseType { get; set; }

    public static bool IsRouterOrLinuxDevice
    {
        get { return Platform == PlatformKind.UbiquityRouter; }
    }

    int _oemID = -1;
    public int OEMID
    {
        get
        {
            if (_oemID == -1)
            {
                _oemID = NativeMethods.GetOemId();
            }

            return _oemID;
        }
    }

    string _lastServerError;
    public string LastServerError
    {
        get { return _lastServerError; }
        set { _lastServerError = value; }
    }

    bool? _supportRemoteDesktop = null;
    public bool SupportRemoteDesktop
    {
        get
        {
            if (_supportRemoteDesktop.HasValue == false)
            {
                _supportRemoteDesktop = true;
            }

            return _supportRemoteDesktop.Value;
        }
    }

    public uint MyProtocolFlags
    {
        get
        {
            uint myProtocolFlags = 0;

            if (ClientTransport.HasMachineKey())
            {
                myProtocolFlags |= 1u;
            }

            if (ConnectionController.HasService() && ConnectionController.GetServiceNames().Count > 0)
            {
                myProtocolFlags |= 2u;
            }

            if (SupportRemoteDesktop)
            {
                myProtocolFlags |= 4u;
            }

            if (Platform == PlatformKind.UbiquityRouter &&
                _supportWingmanAssistance == true)
            {
                myProtocolFlags |= 256u;
            }

            return myProtocolFlags;
        }
    }

    int _domainID;
    public bool IsAnonymous
    {
        get { return _domainID == 0; }
    }

    public int DomainID
    {
        get { return _domainID; }
    }

    public bool IsGatewayRouter
    {
        get
        {
            if (Platform == PlatformKind.UbiquityRouter)
            {
                if (GatewayKind == LicenseCode.None)
                {
                    return true;
                }

                return GatewayKind == LicenseCode.Unknown;
            }
            else
            {
                return false;
            }
        }
    }

    void SetBackupWifiFlags()
    {
        _supportWingmanAssistance = _deviceInfo.GetBoardType() == DeviceInfo.BoardType.WiFiPreconfigured;
    }

    #region public info about the user and the state of the app
    byte[] _deviceID;
    public byte[] DeviceID
    {
        get { return _deviceID; }
        set { _deviceID = value; }
    }

    byte[] _hwID;
    public byte[] HWID
    {
        get { return _hwID; }
        set { _hwID = value; }
    }

    string _deviceName;
    public string DeviceName
    {
        get { return _deviceName; }
        set { _deviceName = value; }
    }

    string _anonymousID;
    public string AnonymousID
    {
        get { return _anonymousID; }
        set { _anonymousID = value; }
    }

    string _anonymousPassword;
    public string AnonymousPassword
    {
        get { return _anonymousPassword; }
        set { _anonymousPassword = value; }
    }

    bool _isOwn;
    public bool IsOwn
    {
        get { return _isOwn; }
        set { _isOwn = value; }
    }

    bool _assistanceRequested;
    public bool AssistanceRequested
    {
        get { return _assistanceRequested; }
        set { _assistanceRequested = value; }
    }

    bool _canRequestAssistance;
    public bool CanRequestAssistance
    {
        get { return _canRequestAssistance; }
        set { _canRequestAssistance = value; }
    }

    bool _requireInfoForAssistanceRequest;
    public bool RequireInfoForAssistanceRequest
    {
        get { return _requireInfoForAssistanceRequest; }
        set { _requireInfoForAssistanceRequest = value; }
    }

    public bool DIO_connect_enabled
    {
        get;
        set;
    }

    public SystemFamily SystemFamily
    {
        get { return _systemFamily; }
        set { _systemFamily = value; }
    }
    #endregion

    public SupportClient()
    {
        SettingsStore.GetInstance().Load();

        ConnectionLogEnabled = false;

        LicenseType = LicenseType.Undefined;

        _deviceInfo = new DeviceInfo();

        InitDeviceInfo();

        _lastPollTick = NetUtil.GetStartTicks();

        HWID = RetHWID();

        if (HWID == null)
        {
            throw new Exception(StringResources.GetResourceString(-1190923324));
        }

        LicenseType = GetLicenseType();

        SetPlatform();

        if (IsRouterOrLinuxDevice)
        {
            _messageRouter = new MessageRouter(this);
        }

        DeviceSettings = new FilterDriverInstaller(SystemFamily);

        if (IsRouterOrLinuxDevice)
        {
            LTSSetting();

            SetBackupWifiFlags();
        }

        Sessions = new Dictionary<byte[], PeerSession>(new ByteArrayComparer());

        // load settings
        ConnectPolicy = (HostState)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190923381), 0);

        ClockSource = new ProcessCpuMonitor();
        NetworkInfo = new NetworkMonitor(this);
        ClientTransport = new ProtectedSession(this);
        ServiceHost = new DeviceRegistry(this, ClientTransport);
        LicenseManager = new LicenseChecker(this, ClientTransport);
        HardwareMonitor = new HardwareProbe();

        ServerConn = new ConnectionManager(
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1),
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2),
            (ProxyType)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924180), 1),
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924164), string.Empty),
            (ushort)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924215), 0),
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924199), string.Empty),
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924251), string.Empty),
            SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924239), 443),
            SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924285), 0),
            ModeSettings.ReadAddressMode(),
            ModeSettings.ReadDefaultMode(),
            _serverText);

        ServerConn.AddServerAddressRequestedHandler(new MessageReceivedHandler(OnServerConnected));

        ServerConn.AddDisconnectedHandler(new EventHandler(delegate(object sender, EventArgs args)
        {
            _connectRequested = false;

            if (ConnectionLogEnabled == false || GetSessionCount() == 0)
                return;

            lock (Sessions)
            {
                if (_supportTimer != null)
                    return;
                _supportTimer = TimerPool.AddOneShot(delegate { SupportTimerCallback(); }, 90000);
            }
        }));

        ServerConn.AddDataReceivedHandler(new ProgressHandler(HandleServerMessage));
        ServerConn.AddErrorHandler(new DataHandler(HandleServerError));
        ServerConn.PropertyChanged += new PropertyChangedEventHandler(serverConnection_PropertyChanged);

        _packetHandlers = new Hashtable((object)new ByteArrayComparer() as IEqualityComparer);

        if (Platform == PlatformKind.LBM40 ||
            SystemFamily == SystemFamily.DT20)
        {
            _connectionWatcher = new ConnectionWatcher(this, ServerConn);
        }

        if (Platform == PlatformKind.UbiquityRouter)
        {
            MessageHub.GetInstance().SendBusCommand(BusCommand.Startup, MessageHub.GetInstance().Hwnd());
        }

        if (IsRouterOrLinuxDevice)
        {
            Thread pingThread = new Thread(new ThreadStart(PingThreadProc));
            pingThread.IsBackground = true;
            pingThread.Start();
        }

        OperationLog = new OperationLog(this);

        StartTimers();
    }

    void LTSSetting()
    {
        if (AddressFilter.Instance().IsUbiquityRouter())
        {
            if (NativeMethods.EnableUSBWireless())
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190923934));
                return;
            }

            Logger.LogError(StringResources.GetResourceString(-1190923937));
        }
    }

    #region handler registration
    public void AddSessionChangedHandler(StateChangedHandler handler)
    {
        lock (this)
        {
            _sessionChanged += handler;
        }
    }

    public void RemoveSessionChangedHandler(StateChangedHandler handler)
    {
        lock (this)
        {
            _sessionChanged -= handler;
        }
    }

    public void AddStatsHandler(StatusChangedHandler handler)
    {
        lock (this)
        {
            _statsChanged += handler;
        }
    }

    public void RemoveStatsHandler(StatusChangedHandler handler)
    {
        lock (this)
        {
            _statsChanged -= handler;
        }
    }

    public void AddMessageHandler(ProgressHandler handler)
    {
        lock (this)
        {
            _messageReceived += handler;
        }
    }

    public void RemoveMessageHandler(ProgressHandler handler)
    {
        lock (this)
        {
            _messageReceived -= handler;
        }
    }
    #endregion

    #region helpers for app
    /// <summary>
    /// Gets a setting for the app
    /// </summary>
    /// <param name="name">setting name</param>
    /// <returns>a setting</returns>
    public int GetIntSetting(string name)
    {
        return SettingsStore.GetInstance().GetIntSetting(name, 0);
    }

    /// <summary>
    /// Gets a setting for the app
    /// </summary>
    /// <param name="name">setting name</param>
    /// <returns>a setting</returns>
    public string GetStringSetting(string name)
    {
        return SettingsStore.GetInstance().GetStringSetting(name, string.Empty);
    }

    /// <summary>
    /// Sets a setting
    /// </summary>
    /// <param name="name">setting name</param>
    /// <param name="value">setting value</param>
    public void SetSetting(string name, string value)
    {
        SettingsStore.GetInstance().SetString(name, value);
    }

    /// <summary>
    /// Saves the settings
    /// </summary>
    public void FlushSettings()
    {
        SettingsStore.GetInstance().Save();
    }
    #endregion

    int GetRetryInterval(int attempt)
    {
        if (attempt == 0)
        {
            return _baseInterval;
        }

        if (attempt == 1)
        {
            return _baseInterval * 3;
        }

        if (attempt == 2)
        {
            return _baseInterval * 6;
        }

        return _baseInterval * 9;
    }

    public void StopMonitoring()
    {
        TrustStore.GetInstance().LoadStore();
    }

    public void RestartConnection()
    {
        global::ConnectionState conStatus = ServerConn.ConnectionStatus;

        if (conStatus == global::ConnectionState.ConnectedAndValidated)
        {
            DisconnectFromServer();
            Thread.Sleep(500);
            ConnectToServer();
        }
        else if (conStatus == global::ConnectionState.Disconnected)
        {
            ConnectToServer();
        }
    }

    public static void EnableHardwareChannels()
    {
        if (Platform == PlatformKind.HMI25 ||
            Platform == PlatformKind.HMI30 ||
            Platform == PlatformKind.UbiquityRouter ||
            Platform == PlatformKind.R271iMX6 ||
            Platform == PlatformKind.HMI40 ||
            Platform == PlatformKind.LBM40)
        {
            NativeMethods.IClearRegBit(0x80000001u);

            NativeMethods.IClearRegBit(0x80000002u);
        }
    }

    byte[] RetHWID()
    {
        return ComputeHWID();
    }

    byte[] ComputeHWID()
    {
        if (SystemFamily == SystemFamily.UbiquityRouter)
        {
            byte[] hwID = RetPhysicalMacAddress();

            if (hwID != null)
            {
                return hwID;
            }
        }

        return RetMachineIdentifier();
    }

    void InitDeviceInfo()
    {
        if (_deviceInfo.GetPhysicalMac() == null)
        {
            return;
        }

        SystemFamily = _deviceInfo.GetSystemFamily();
        GatewayKind = _deviceInfo.GetLicenseCode();
        BoardKind = _deviceInfo.GetBoardType();
        ChassisKind = _deviceInfo.GetChassisType();
    }

    byte[] RetPhysicalMacAddress()
    {
        if (_deviceInfo.GetPhysicalMac() == null)
        {
            return null;
        }

        // Convert the MAC address (Physical Address) for most efficient transmission across network
        SHA1CryptoServiceProvider cspSHA1 = new SHA1CryptoServiceProvider();
        return cspSHA1.ComputeHash(_deviceInfo.GetPhysicalMac());
    }

    byte[] RetMachineIdentifier()
    {
        IntPtr machineIdentifier = Marshal.AllocHGlobal(100);

        int bytesReturned = NativeMethods.GetPlatformIdentifier(machineIdentifier, 100);

        // Physical Address retrieval request failed for some reason
        if (bytesReturned == 0)
        {
            return null;
        }

        byte[] id = new byte[100];
        Marshal.Copy(machineIdentifier, id, 0, bytesReturned);

        Marshal.FreeHGlobal(machineIdentifier);

        // Convert the Platform Identifier (Machine identifying string) for most efficient transmission across network
        SHA1CryptoServiceProvider cspSHA1 = new SHA1CryptoServiceProvider();
        return cspSHA1.ComputeHash(id, 0, bytesReturned);
    }

    public void ApplyProtocolFlags(uint changeFlags)
    {
        lock (_flagsLock)
        {
            bool restart = false;

            if ((changeFlags & 1u) != 0)
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190924269));
                ReloadServerSettings();
            }

            if ((changeFlags & 2u) != 0 ||
                (changeFlags & 4u) != 0)
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190924088));
                restart = true;
            }

            if ((changeFlags & 8u) != 0)
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190924122));
                StopMonitoring();
                restart = true;
            }

            if (restart)
            {
                RestartConnection();
            }
        }
    }

    void ReloadServerSettings()
    {
        string server1 = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1);
        string server2 = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2);

        SettingsStore.GetInstance().Load();

        ConnectionManager.ProxyType = (ProxyType)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924180), 1);
        ConnectionManager.ProxyHost = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924164), string.Empty);
        ConnectionManager.ProxyPort = (ushort)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924215), 0);
        ConnectionManager.ProxyUser = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924199), string.Empty);
        ConnectionManager.ProxyPassword = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924251), string.Empty);

        if (server1 != SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1) ||
            server2 != SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2))
        {
            ServerConn.SetServerAddresses(
                SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1),
                SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2));
            ServerConn.ResetClients();
        }

        HostState policy = (HostState)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190923381), 0);

        if (ConnectPolicy != policy)
        {
            ConnectPolicy = policy;

            if (ConnectPolicy == HostState.Always)
            {
                if (ServerConn.ConnectionStatus != global::ConnectionState.ConnectedAndValidated)
                {
                    ConnectToServer();
                }
            }
            else if (ConnectPolicy == HostState.DigitalInput)
            {
                if (!DIO_connect_enabled && RouterConnectRequested)
                {
                    DisconnectFromServer();
                }
                else if (DIO_connect_enabled && !RouterConnectRequested)
                {
                    ConnectToServer();
                }
            }
            else if (ConnectPolicy == HostState.OnDemand)
            {
                if (RouterConnectRequested)
                {
                    DisconnectFromServer();
                }
            }
            else if (ConnectPolicy == HostState.Never && RouterConnectRequested)
            {
                DisconnectFromServer();
            }
        }

        Dispatcher(HostEvent.SettingsReloaded, null);
    }

    void SetPlatform()
    {
        Platform = PlatformDetector.DetectPlatform(SystemFamily);

        Logger.LogInfo(StringResources.GetResourceString(-1190924132) + Platform.ToString() + StringResources.GetResourceString(-1190923924));
    }

    void PingThreadProc()
    {
        if (AppConfig.GetInstance().GetPendingJobs().Count != 0 || LicenseValidator.CollectUniqueNames().Count != 0)
        {
            NativeMethods.Sleep(50);
        }

        while (_exitPolling == false)
        {
            int now = NetUtil.GetTickCount();
            if (now - _lastPollTick > 3000)
            {
                _lastPollTick = now;
                MessageHub.GetInstance().PostBusCommand(BusCommand.Poll, IntPtr.Zero);
            }

            Thread.Sleep(250);
        }
    }

    LicenseType GetLicenseType()
    {
        if (GatewayKind == LicenseCode.ProOem || GatewayKind == LicenseCode.Pro)
        {
            return LicenseType.Pro;
        }

        if (GatewayKind == LicenseCode.BasicOem || GatewayKind == LicenseCode.Basic)
        {
            return LicenseType.Basic;
        }

        if (GatewayKind == LicenseCode.ProROem || GatewayKind == LicenseCode.ProR)
        {
            return LicenseType.ProR;
        }

        return LicenseStore.Instance().Load(HWID);
    }

    #region session state
    public void UpdateSessionSettings(PeerSession session, ConnectionStatus status)
    {
        lock (_sessionLock)
        {
            if (status.IsConnected)
            {
                foreach (PeerSession conn in GetSessions())
                {
                    conn.Relay.LastSequence = SequenceNumber;
                }

                SessionState = SessionHandle.Active;
                ConnectionFlags = status.Flags;
                session.Relay.IsActive = status.IsConnected;

                SupervisorSessionState state = default(SupervisorSessionState);
                state.State = SessionState;
                state.Sequence = SequenceNumber;
                state.Flags = status.Flags;
                state.IsAuthenticated = status.IsAuthenticated;
                state.DeviceId = session.GetDeviceId();
                Dispatcher(HostEvent.SessionStateChanged, state);
            }
            else
            {
                session.Relay.IsActive = status.IsConnected;
            }
        }
    }

    void CheckIdle()
    {
        if (ConnectionState == 1)
        {
            bool empty = false;

            lock (Sessions)
            {
                if (Sessions.Count == 0)
                {
                    empty = true;
                }
            }

            if (empty)
            {
                SetConnectionState(0);
            }
        }
    }

    void ResetSessionStateIfIdle()
    {
        lock (Sessions)
        {
            foreach (PeerSession conn in Sessions.Values)
            {
                if (conn.Relay.IsActive)
                {
                    return;
                }
            }
        }

        lock (_sessionLock)
        {
            if (SessionState != SessionHandle.Idle)
            {
                SessionState = SessionHandle.Idle;

                SupervisorSessionState state = default(SupervisorSessionState);
                state.State = SessionState;
                state.Sequence = SequenceNumber;
                state.Flags = 0u;
                state.IsAuthenticated = false;
                state.DeviceId = null;
                Dispatcher(HostEvent.SessionStateChanged, state);
            }
        }
    }

    public void NotifySessionCode(int code)
    {
        Dispatcher(HostEvent.SessionCode, code);
    }

    public void SetSequenceNumber(int sequence)
    {
        SequenceNumber = sequence;
    }

    public void UpdateSessionState()
    {
        lock (_sessionLock)
        {
            if (SessionState == SessionHandle.Active || SessionState == SessionHandle.Stalled)
            {
                ResetSessionStateIfIdle();
            }

            if (SessionState == SessionHandle.Active)
            {
                foreach (PeerSession conn in GetSessions())
                {
                    if (conn.Relay.IsActive && SequenceNumber > conn.Relay.LastSequence + 8)
                    {
                        SessionState = SessionHandle.Stalled;

                        SupervisorSessionState state = default(SupervisorSessionState);
                        state.State = SessionHandle.Stalled;
                        Dispatcher(HostEvent.SessionStateChanged, state);
                    }
                }

                return;
            }

            if (SessionState == SessionHandle.Stalled)
            {
                bool stalled = false;

                foreach (PeerSession conn in GetSessions())
                {
                    if (conn.Relay.IsActive && SequenceNumber >= conn.Relay.LastSequence + 8 - 1)
                    {
                        stalled = true;
                        break;
                    }
                }

                if (!stalled)
                {
                    SessionState = SessionHandle.Active;

                    SupervisorSessionState state = default(SupervisorSessionState);
                    state.State = SessionState;
                    state.Flags = ConnectionFlags;
                    state.Sequence = SequenceNumber;
                    state.IsAuthenticated = false;
                    Dispatcher(HostEvent.SessionStateChanged, state);
                }
            }
        }
    }
    #endregion

    void serverConnection_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == StringResources.GetResourceString(-1190921553))
        {
            Dispatcher(HostEvent.ConnectionStatusChanged, ServerConn.ConnectionStatus);

            if (IsRouterOrLinuxDevice)
            {
                RouterLedState state;

                switch (ServerConn.ConnectionStatus)
                {
                    case global::ConnectionState.Connected:
                    case global::ConnectionState.Connecting:
                    case global::ConnectionState.Failed:
                        state = RouterLedState.Connecting;
                        break;
                    case global::ConnectionState.ConnectedAndValidated:
                        state = IsAnonymous ? RouterLedState.Anonymous : RouterLedState.Registered;
                        break;
                    default:
                        state = RouterLedState.Disconnected;
                        break;
                }

                if (_ledState != state)
                {
                    bool accountError = _ledState == RouterLedState.NotRegistered || _ledState == RouterLedState.AccountConflict;

                    if (!accountError || state == RouterLedState.Disconnected)
                    {
                        _ledState = state;
                        MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)state);
                    }
                }
            }
        }
    }

    void ReportServerError(string message)
    {
        Dispatcher(HostEvent.ServerError, message);
    }

    bool ShouldAutoConnect()
    {
        if (Platform == PlatformKind.UbiquityRouter)
        {
            return ConnectPolicy == HostState.Always;
        }

        return SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190923998), 0) == 1 &&
            SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924026), 1) == 1;
    }

    #region timers
    void ScheduleRecurringTasks()
    {
        TimerPool.AddRecurring(delegate { CheckSessions(); }, 2000);

        TimerPool.AddRecurring(delegate
        {
            bool ipChanged, licenseChanged, transportChanged, hardwareChanged;
            NetworkInfo.PollChanges(out ipChanged, out licenseChanged, out transportChanged, out hardwareChanged);

            if (ipChanged)
            {
                SendIpAddresses();
            }

            if (licenseChanged)
            {
                LicenseManager.Run();
            }

            if (transportChanged)
            {
                ClientTransport.ValidateAndActivate();
            }

            if (hardwareChanged)
            {
                HardwareMonitor.Update(NetworkInfo.GetHardwareState());
            }
        }, 2000);

        TimerPool.AddRecurring(delegate { UpdateSessionState(); }, 500);

        TimerPool.AddRecurringDelayed(delegate
        {
            if (!AddressFilter.Instance().IsUbiquityRouter() && NativeMethods.PrepareNetworkDriver())
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190923108));
            }
        }, 60000, 60000);
    }

    void ScheduleStartupTasks()
    {
        _connectTimer = null;

        if (ShouldAutoConnect())
        {
            _connectTimer = TimerPool.AddOneShot(delegate { ConnectToServer(); }, 10000);
        }

        Scheduler.TimerHandle probeTimer = TimerPool.AddOneShot(delegate
        {
            if (!AddressFilter.Instance().IsUbiquityRouter() && NativeMethods.PrepareNetworkDriver())
            {
                if (_connectTimer != null)
                {
                    _connectTimer.Reschedule(2000);
                }

                Logger.LogInfo(StringResources.GetResourceString(-1190923108));
            }

            if (AddressFilter.Instance().IsUbiquityRouter())
            {
                if (AddressFilter.Instance().Initialize())
                {
                    if (_connectTimer != null)
                    {
                        _connectTimer.Reschedule(2000);
                    }

                    Logger.LogInfo(StringResources.GetResourceString(-1190922882));
                    return;
                }

                Logger.LogError(StringResources.GetResourceString(-1190922920));
            }
        }, 9000);

        TimerPool.AddOneShot(delegate
        {
            if (SystemState.IsNetworkReady())
            {
                if (_connectTimer != null)
                {
                    _connectTimer.Reschedule(2000);
                }

                if (probeTimer != null)
                {
                    probeTimer.Reschedule(2000);
                }
            }
        }, 8000);

        if (ConnectionController.HasService())
        {
            _serviceTimer = TimerPool.AddOneShot(delegate { ServiceManagerAccess.GetInstance().Refresh(); }, 5000);
        }
    }

    void StartTimers()
    {
        ScheduleRecurringTasks();
        ScheduleStartupTasks();
        TimerPool.Start();
    }
    #endregion

    public void SendIpAddresses()
    {
        ServerInfo addresses = default(ServerInfo);

        addresses.Name = PrivateIP;
        addresses.Version = PrivateBridgeIP;
        addresses.Port = 0;

        BroadcastToSessions(MessageKind.UpdateIPV2, addresses);
        SendServerMessage(MessageKind.UpdateIPV2, addresses);
    }

    void CheckSessions()
    {
        byte[] droppedId = null;

        while (true)
        {
            if (droppedId != null)
            {
                RemoveSession(droppedId);
                NotifySessionsChanged();
                ResetSessionStateIfIdle();
                CheckIdle();
            }

            PeerSession dropped = null;

            foreach (PeerSession conn in GetSessions())
            {
                if (conn.IsDisposed() || conn.IsStale())
                {
                    dropped = conn;
                    break;
                }
            }

            if (dropped == null)
            {
                break;
            }

            if (!dropped.IsDisposed() && dropped.IsStale())
            {
                Logger.LogInfo(StringResources.GetResourceString(-1190923798) + BitConverter.ToString(dropped.GetDeviceId()));
            }

            droppedId = dropped.GetDeviceId();
            dropped.Dispose();
        }

        foreach (PeerSession conn in GetSessions())
        {
            conn.SendKeepAliveIfDue();
        }
    }

    public void BroadcastDeviceRename(string detail, string alias)
    {
        Identity identity = default(Identity);
        identity.Alias = alias;

        string suffix = detail ?? string.Empty;
        identity.DisplayName = string.Concat(DeviceName, suffix == string.Empty ? string.Empty : string.Concat(StringResources.GetResourceString(-1190923838), detail, StringResources.GetResourceString(-1190932821)));

        BroadcastToSessions(MessageKind.DeviceNameNotify, identity);

        foreach (PeerSession conn in GetSessions())
        {
            OperationLog.LogRename(conn, alias, StringResources.GetResourceString(-1190923819));
        }
    }

    public void BroadcastSessionUpdate(byte[] sourceId, HostPair pair)
    {
        ByteArrayComparer comparer = new ByteArrayComparer();

        foreach (PeerSession conn in GetSessions())
        {
            if (comparer.Equals(conn.GetDeviceId(), sourceId))
            {
                continue;
            }

            Identity identity = default(Identity);
            identity.Alias = pair.Alias;
            identity.DisplayName = pair.Host;
            conn.SendNotification(MessageKind.DeviceNameNotify, identity);

            OperationLog.LogRename(conn, pair.Alias, StringResources.GetResourceString(-1190923864) + pair.Host + StringResources.GetResourceString(-1190932821));
        }
    }

    #region Handle Assistance Notifications
    public void SendAssistanceMessage(string organization, string department, string location)
    {
        OrganizationInfo packet = default(OrganizationInfo);

        packet.Organization = organization;
        packet.Department = department;
        packet.Location = location;

        SendServerMessage(MessageKind.DeviceOpenRequestAssistanceRequest, packet);
        Logger.LogInfo(StringResources.GetResourceString(-1190923852));
    }

    public void RequestCloseAssistance()
    {
        SendServerMessage(MessageKind.DeviceCloseRequestedAssistanceRequest, null);
        Logger.LogInfo(StringResources.GetResourceString(-1190923882));
    }

    public void RequestAnonymousPasswordChange()
    {
        SendServerMessage(MessageKind.AnonymousPasswordChangeRequest, null);
    }
    #endregion

    public void SetConnectionState(int state)
    {
        ConnectionState = state;
        Dispatcher(HostEvent.ConnectionStateChanged, ConnectionState);
    }

    #region sessions
    public PeerSession FindSession(byte[] targetID)
    {
        PeerSession conn = null;

        lock (Sessions)
        {
            Sessions.TryGetValue(targetID, out conn);
        }

        return conn;
    }

    public List<PeerSession> GetSessions()
    {
        List<PeerSession> sessions = new List<PeerSession>();

        lock (Sessions)
        {
            foreach (PeerSession conn in Sessions.Values)
            {
                sessions.Add(conn);
            }
        }

        return sessions;
    }

    public int GetSessionCount()
    {
        lock (Sessions)
        {
            return Sessions.Count;
        }
    }

    void NotifySessionsChanged()
    {
        List<PeerSession> sessions = GetSessions();
        List<string> endpoints = new List<string>();

        if (sessions.Count > 0)
        {
            foreach (PeerSession conn in sessions)
            {
                endpoints.Add(conn.GetEndpoint());
            }

            Dispatcher(HostEvent.SessionsChanged, sessions);

            if (IsRouterOrLinuxDevice)
            {
                MessageHub.GetInstance().SendBusCommand(BusCommand.SessionsActive, new IntPtr(1));
            }
        }
        else
        {
            Dispatcher(HostEvent.SessionsChanged, null);

            if (IsRouterOrLinuxDevice)
            {
                MessageHub.GetInstance().SendBusCommand(BusCommand.SessionsActive, IntPtr.Zero);
            }
        }

        StringListHolder list = default(StringListHolder);
        list.Items = endpoints;
        BroadcastToSessions(MessageKind.SupervisorListNotify, list);

        if (_statsChanged != null)
        {
            StatusChangedArgs args = new StatusChangedArgs();
            args.StatusCode = sessions.Count;
            _statsChanged(this, args);
        }
    }

    /// <summary>
    /// Called when disposing a connection to the other Device.
    /// </summary>
    /// <param name="targetID">ID target</param>
    public void DropSession(byte[] targetID)
    {
        if (targetID == null)
        {
            return;
        }

        PeerSession conn = FindSession(targetID);

        if (conn != null)
        {
            conn.SendMessage(MessageKind.DropSupervisorConnectionNotify, null, PatchFlag.None);
            conn.Dispose();

            Logger.LogInfo(StringResources.GetResourceString(-1190922638) + BitConverter.ToString(targetID) + StringResources.GetResourceString(-1190922708));
        }
    }
    #endregion

    #region packet handling
    public void HandleServerMessage(object sender, ProgressEventArgs args)
    {
        RecordEnvelope envelope = args.Progress;
        PeerSession source = FindSession(envelope.Header.SourceId);

        if (source != null)
        {
            if (!source.IsDisposed() && source.HandleMessage(sender, args))
            {
                return;
            }
        }

        switch (envelope.Header.Kind)
        {
            case MessageKind.NetworkControl:
                RecordSerializer.Deserialize<ProfileCertificate>(envelope.Payload);
                return;

            case MessageKind.RegisterDeviceReply:
                DeviceRegistrationReplyHandler(sender, envelope);
                return;

            case MessageKind.ConnectRequest:
            {
                ConnectRequest request = RecordSerializer.Deserialize<ConnectRequest>(envelope.Payload);
                PeerSession conn;

                lock (Sessions) //lock dictionary
                {
                    if (Sessions.ContainsKey(request.DeviceID))
                    {
                        PeerSession overlapConn = Sessions[request.DeviceID];
                        overlapConn.Dispose();
                        Sessions.Remove(request.DeviceID);
                    }

                    conn = new PeerSession(this, request.DeviceID, request.ServerInstance, request.Flags);
                    Sessions.Add(request.DeviceID, conn);
                }

                conn.SetSessionName(request.SessionName);
                conn.SetEndpoint(request.Endpoint);
                IsOwn = request.IsOwn;

                ProtocolMessage reply = default(ProtocolMessage);
                reply.Kind = EndpointKind.Device;
                reply.DeviceID = DeviceID;
                reply.DeviceName = DeviceName;
                reply.PrivateIP = PrivateIP;
                reply.PrivateBridgeIP = PrivateBridgeIP;
                reply.PublicIP = PublicIP;
                reply.IsOwn = IsOwn;
                reply.Reserved = 0;
                reply.ProtocolFlags = MyProtocolFlags;
                reply.ProtocolVersion = 1026u;
                reply.Version = RuntimeVersion.VersionNumber;
                reply.ServerInstance = request.ServerInstance;

                conn.SetState(PeerSessionState.Connected);
                conn.SendNotification(MessageKind.ConnectReply, reply);
                NotifySessionsChanged();
                return;
            }

            case MessageKind.EditDeviceReply:
            {
                EditDeviceReplyMessage reply = RecordSerializer.Deserialize<EditDeviceReplyMessage>(envelope.Payload);

                if (!NetUtil.BytesEqual(reply.DeviceID, DeviceID) || string.IsNullOrEmpty(reply.DeviceName))
                {
                    return;
                }

                DeviceName = reply.DeviceName;
                Dispatcher(HostEvent.EditDeviceReply, reply);
                return;
            }

            case MessageKind.RegisterLicenseSNReply:
                RecordSerializer.Deserialize<DataChunk>(envelope.Payload);
                SettingsStore.GetInstance().Load();
                SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190923290), null);
                SettingsStore.GetInstance().Save();
                return;

            case MessageKind.RegisterDeviceAccountNotify:
                RegisterDeviceAccountChangeHandler(envelope);
                return;

            case MessageKind.AnonymousPasswordChangeReply:
            {
                AnonymousCredentials reply = RecordSerializer.Deserialize<AnonymousCredentials>(envelope.Payload);

                AnonymousID = reply.Login;
                AnonymousPassword = reply.Password;

                Dispatcher(HostEvent.AccountModeChanged, true);
                return;
            }

            case MessageKind.ServerDevicePing:
                SendServerMessage(MessageKind.DeviceServerPong, null);
                return;

            case MessageKind.BlobIDReply:
            {
                BytesHolder reply = RecordSerializer.Deserialize<BytesHolder>(envelope.Payload);
                ServerBlob = reply.Data;
                return;
            }

            case MessageKind.DeviceRegistrationInfo:
            {
                UserInfo info = RecordSerializer.Deserialize<UserInfo>(envelope.Payload);

                if (LicenseType != info.Role)
                {
                    LicenseStore.Instance().Save(info.Role, HWID);
                    LicenseType = info.Role;
                    LicenseManager.Run();
                    ClientTransport.ValidateAndActivate();
                }

                Dispatcher(HostEvent.UserInfoReceived, info);
                return;
            }

            case MessageKind.AnonymousMigrationGetSerialNumberRequest:
                AnonMigGetSerial(envelope);
                return;

            case MessageKind.AnonymousMigrationChangeConfigurationRequest:
                AnonMigChangeConfiguration(envelope);
                return;

            case MessageKind.AnonymousMigrationChangeConfigurationAcknowledge:
                ServerConn.SetServerAddresses(
                    SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1),
                    SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2));
                ServerConn.ResetClients();

                Dispatcher(HostEvent.AnonymousMigrationSuccess, null);
                return;

            case MessageKind.ConnectionLogsExportReply:
            {
                Bundle reply = BinarySerializer.Deserialize<Bundle>(envelope.Payload);

                ExportResult resultReply = default(ExportResult);
                resultReply.Status = (int)reply.Context;

                if (reply.Context == ExportStatus.Confirm || reply.Context == ExportStatus.Warning)
                {
                    if (!ReportWriter.WriteReport(reply, _exportPath))
                    {
                        resultReply.Status = 0;
                    }
                }

                Dispatcher(HostEvent.ConnectionLogsExportReply, resultReply);
                return;
            }

            case MessageKind.DeviceConfigurationNotify:
            {
                ToggleFlags packet = BinarySerializer.Deserialize<ToggleFlags>(envelope.Payload);

                if (packet.IsEnabled == true)
                {
                    ConnectionLogEnabled = packet.IsVisible;
                }

                return;
            }

            case MessageKind.DeviceOpenRequestAssistanceReply:
            {
                ReplyWrapper needReply = BinarySerializer.Deserialize<ReplyWrapper>(envelope.Payload);

                if (needReply.Reply == 0)
                {
                    AssistanceRequested = true;
                }

                Dispatcher(HostEvent.DeviceOpenRequestAssistanceReply, needReply);
                return;
            }

            case MessageKind.DeviceCloseRequestedAssistanceReply:
            {
                CloseAssistanceReply closeReply = BinarySerializer.Deserialize<CloseAssistanceReply>(envelope.Payload);

                if (closeReply.Result == CloseAssistanceResult.Closed)
                {
                    AssistanceRequested = false;
                }

                Dispatcher(HostEvent.DeviceCloseRequestedAssistanceReply, closeReply);
                return;
            }

            case MessageKind.RequestAssistanceNotify:
            {
                AssistanceRequestNotify notify = BinarySerializer.Deserialize<AssistanceRequestNotify>(envelope.Payload);

                AssistanceRequested = notify.RequestTime.DateTime != RecordSerializer.EpochStart;

                Dispatcher(HostEvent.RequestAssistanceNotifyToDevice, notify);
                return;
            }

            case MessageKind.DeviceCanRequestAssistanceNotify:
            {
                CanRequestAssistanceNotify notify = BinarySerializer.Deserialize<CanRequestAssistanceNotify>(envelope.Payload);
                CanRequestAssistance = notify.Value;

                Dispatcher(HostEvent.DeviceCanRequestAssistanceNotify, notify);
                return;
            }

            case MessageKind.DeviceRequireInfoForAssistanceRequestNotify:
            {
                FlagWrapper notify = BinarySerializer.Deserialize<FlagWrapper>(envelope.Payload);
                RequireInfoForAssistanceRequest = notify.Value;

                Dispatcher(HostEvent.DeviceRequireInfoForAssistanceRequestNotify, notify);
                return;
            }

            case MessageKind.RegisterMultiLicenseSNReply:
            {
                PlatformSettings settings = new PlatformSettings();
                settings.DeleteFile();
                return;
            }

            case MessageKind.UpdateUserPermissionsNotify:
                UpdatePermissionsHandler(envelope);
                return;

            default:
                break;
        }

        if (_messageReceived != null)
        {
            ProgressEventArgs forwarded = new ProgressEventArgs();
            forwarded.Progress = envelope;
            _messageReceived(this, forwarded);
        }
    }

    void UpdatePermissionsHandler(RecordEnvelope envelope)
    {
        PermissionsNotify packet = BinarySerializer.Deserialize<PermissionsNotify>(envelope.Payload);

        if (packet.DeviceID == null)
        {
            return;
        }

        PeerSession session = FindSession(packet.DeviceID);

        if (session == null)
        {
            return;
        }

        global::ConnectionFlags oldFlags = session.GetFlags();

        session.SetFlags(packet.Flags);

        if (session.MatchesFlags(oldFlags, global::ConnectionFlags.RemoteDesktop)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.FileTransfer)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.NetworkDrive)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.Printer)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.LanAccess)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.UsbAccess)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.SerialAccess)
            || session.MatchesFlags(oldFlags, global::ConnectionFlags.Assistance))
        {
            session.Dispose();
            Logger.LogInfo(StringResources.GetResourceString(-1190922392));
        }
    }

    void RegisterDeviceAccountChangeHandler(RecordEnvelope envelope)
    {
        ConfigRecord notify = RecordSerializer.Deserialize<ConfigRecord>(envelope.Payload);

        if (notify.ConnectedDeviceID == 0)
        {
            AnonymousID = notify.Login;
            AnonymousPassword = notify.Password;

            // anonymous device are forced to be not logging
            ConnectionLogEnabled = false;
            RequireInfoForAssistanceRequest = false;
            CanRequestAssistance = false;
            AssistanceRequested = false;

            if (Platform == PlatformKind.UbiquityRouter)
            {
                LocalStore.Instance().DeleteData();
                DisconnectFromServer();
                MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)RouterLedState.NotRegistered);
            }
            else
            {
                MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)RouterLedState.Anonymous);
            }
        }
        else
        {
            AnonymousID = string.Empty;
            AnonymousPassword = string.Empty;

            // registered device options
            ConnectionLogEnabled = notify.LogEnabled;

            RequireInfoForAssistanceRequest = notify.RequireInfoForAssistanceRequest;
            CanRequestAssistance = notify.CanRequestAssistance;
            AssistanceRequested = notify.AssistanceRequested;

            PlatformSettings settings = new PlatformSettings();
            settings.Load();
            List<string> entries = settings.GetEntries();

            if (entries.Count > 0)
            {
                FileChunk chunk = default(FileChunk);
                chunk.DeviceID = DeviceID;
                chunk.Entries = entries;
                SendServerMessage(MessageKind.RegisterMultiLicenseSNRequest, chunk);
            }

            MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)RouterLedState.Registered);
        }

        if (_sessionChanged != null)
        {
            StateChangedEventArgs changed = new StateChangedEventArgs();
            changed.IsRegistered = !(notify.ConnectedDeviceID == 0);
            _sessionChanged(this, changed);
        }

        _domainID = notify.ConnectedDeviceID;

        Dispatcher(HostEvent.AccountModeChanged, notify.ConnectedDeviceID == 0);
    }

    void DeviceRegistrationReplyHandler(object sender, RecordEnvelope envelope)
    {
        ServerConnectionInfo arg = RecordSerializer.Deserialize<ServerConnectionInfo>(envelope.Payload);

        if (arg.Reply == LoginResult.Accepted)
        {
            _domainID = arg.DomainID;
            DeviceID = arg.DeviceID;
            DeviceName = arg.DeviceName;
            ConnectionLogEnabled = arg.LogEnabled;
            if (arg.BlobData != null)
            {
                LocalStore.Instance().WriteData(arg.BlobData);
            }

            MessageLimit = arg.MessageLimit;
            ServerConn.ConnectionTimeout = arg.ConnectionTimeout;

            AnonymousID = arg.AnonymousID;
            AnonymousPassword = arg.AnonymousPassword;
            AssistanceRequested = arg.AssistanceRequested;
            CanRequestAssistance = arg.CanRequestAssistance;
            RequireInfoForAssistanceRequest = arg.RequireInfoForAssistanceRequest;

            Dispatcher(HostEvent.AccountModeChanged, arg.DomainID == 0);

            PublicIP = arg.SourceIPAddr;
            ServerProbe.PrimaryServerName = arg.PrimaryServer;
            ServerProbe.SecondaryServerName = arg.SecondaryServer;

            if (arg.DomainID == 0 && Platform == PlatformKind.UbiquityRouter)
            {
                LocalStore.Instance().DeleteData();
                DisconnectFromServer();
                MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)RouterLedState.NotRegistered);
            }

            if (_sessionChanged != null)
            {
                StateChangedEventArgs changed = new StateChangedEventArgs();
                changed.IsRegistered = !(arg.DomainID == 0);
                _sessionChanged(this, changed);
            }
        }

        ServerConn.ApplyActiveServer(sender);

        UpdateRegistrySettings();

        switch (arg.Reply)
        {
            case LoginResult.Accepted:
                Dispatcher(HostEvent.RegisterDeviceReply, arg);
                OnRegistrationAccepted(sender);
                break;
            case LoginResult.RefusedInvalidLogin:
                Dispatcher(HostEvent.NotifyErrorMessage, StringResources.GetResourceString(-1190922739));
                ServerConn.Disconnect();
                break;
            case LoginResult.RefusedProtocolError:
                Dispatcher(HostEvent.NotifyErrorMessage, StringResources.GetResourceString(-1190922524));
                ServerConn.Disconnect();
                break;
            case LoginResult.NewerClientRequired:
                Dispatcher(HostEvent.NotifyErrorMessage, StringResources.GetResourceString(-1190922509) + LocalizationResources.AppResources.ProductDisplayName + StringResources.GetResourceString(-1190922539));
                ServerConn.Disconnect();
                break;
            case LoginResult.DeviceRegistrationErrorMachineInBlobNotFound:
            case LoginResult.DeviceRegistrationErrorBlobAndPassedHWMismatch:
            case LoginResult.DeviceRegistrationErrorBlobAndServerMismatch:
            case LoginResult.ExistingHWIDAndDifferentDomainID:
            case LoginResult.BlobDecodeException:
                if (_pendingState != PendingState.None)
                {
                    LocalStore.Instance().RemoveVersion(_pendingState);
                }
                else
                {
                    Dispatcher(HostEvent.DeviceRegistrationErrorReply, arg.Reply);
                }

                if (Platform == PlatformKind.UbiquityRouter)
                {
                    LocalStore.Instance().DeleteData();
                    DisconnectFromServer();
                    _ledState = RouterLedState.NotRegistered;
                    MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState,
                        arg.Reply == LoginResult.ExistingHWIDAndDifferentDomainID ? (IntPtr)(int)RouterLedState.AccountConflict : (IntPtr)(int)RouterLedState.NotRegistered);
                }
                break;

            case LoginResult.UnsupportedVersion:
                Dispatcher(HostEvent.NotifyErrorMessage, StringResources.GetResourceString(-1190922586));
                break;
        }

        if (IsGatewayRouter)
        {
            DisconnectFromServer();
        }
    }

    void HandleServerError(object sender, DataEventArgs args)
    {
        Dispatcher(HostEvent.NotifyErrorMessage, args.Message);
    }
    #endregion

    public void RequestConnectionLogs(string exportPath, DateTime start, DateTime end)
    {
        _exportPath = exportPath;

        DateRange range = default(DateRange);
        range.Start = start;
        range.End = end;

        SendServerMessage(MessageKind.ConnectionLogsExportRequest, range);
    }

    #region Anonymous migration
    /// <summary>
    /// Gets the anon mig serial number.
    /// </summary>
    /// <param name="obj">The obj.</param>
    void AnonMigGetSerial(RecordEnvelope obj)
    {
        SerialNumberRequest request = BinarySerializer.Deserialize<SerialNumberRequest>(obj.Payload);

        ReleaseInfo reply = default(ReleaseInfo);
        reply.Build = 1;
        reply.Channel = request.SerialNumber;
        reply.Notes = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190923290), string.Empty);

        SendMessageToDevice(obj.Header.SourceId, MessageKind.AnonymousMigrationGetSerialNumberReply, reply);
    }

    /// <summary>
    /// Changes the anon mig configuration.
    /// </summary>
    /// <param name="obj">The obj.</param>
    void AnonMigChangeConfiguration(RecordEnvelope obj)
    {
        TagSet chanConfig = BinarySerializer.Deserialize<TagSet>(obj.Payload);

        ThreadPool.QueueUserWorkItem(delegate(object state)
        {
            Generation reply = default(Generation);
            reply.Value = 0;

            try
            {
                SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190929774), chanConfig.Name);
                SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190929538), chanConfig.Name);

                if (chanConfig.Category != string.Empty)
                {
                    SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190923290), chanConfig.Category);
                }

                SettingsStore.GetInstance().Save();

                LocalStore.Instance().RemoveVersion(PendingState.None);

                SaveSetupLogs(chanConfig.Tags);

                reply.Value = 1;
                SendMessageToDevice(obj.Header.SourceId, MessageKind.AnonymousMigrationChangeConfigurationReply, reply);
            }
            catch
            {
                if (reply.Value == 0)
                {
                    SendMessageToDevice(obj.Header.SourceId, MessageKind.AnonymousMigrationChangeConfigurationReply, reply);
                }
            }
        });
    }
    #endregion

    public void SaveSetupLogs(List<string> logs)
    {
        try
        {
            if (logs.Count <= 0)
            {
                return;
            }

            string directory = TrustStore.GetInstance().GetStorePath();

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            foreach (string log in logs)
            {
                string path = string.Empty;

                do
                {
                    path = Path.Combine(directory, string.Concat(Guid.NewGuid().ToString(), StringResources.GetResourceString(-1190922404)));
                } while (File.Exists(path));

                using (StreamWriter writer = File.CreateText(path))
                {
                    writer.Write(log);
                }
            }
        }
        catch
        {
            throw new Exception();
        }
    }

    public void ConnectToServer()
    {
        Logger.LogInfo(StringResources.GetResourceString(-1190922415));

        if (IsRouterOrLinuxDevice)
        {
            RouterConnectRequested = true;

            if (Platform == PlatformKind.UbiquityRouter)
            {
                if (!LocalStore.Instance().HasStoredData())
                {
                    Logger.LogInfo(StringResources.GetResourceString(-1190922444));
                    MessageHub.GetInstance().SendBusCommand(BusCommand.ConnectionState, (IntPtr)(int)RouterLedState.NotRegistered);
                    return;
                }
            }
        }

        LastServerError = string.Empty;
        TimerPool.Cancel(_connectTimer);

        SettingsStore.GetInstance().Load();

        ServerConn.ForcePort = SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924285), 0);
        ConnectionManager.ProxyType = (ProxyType)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924180), 1);
        ConnectionManager.ProxyHost = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924164), string.Empty);
        ConnectionManager.ProxyPort = (ushort)SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924215), 0);
        ConnectionManager.ProxyUser = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924199), string.Empty);
        ConnectionManager.ProxyPassword = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190924251), string.Empty);

        ServerConn.SetServerAddresses(
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929774), LocalizationResources.AppResources.ConnectServer1),
            SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190929538), LocalizationResources.AppResources.ConnectServer2));

        _connectRequested = true;

        ServerConn.Connect();
    }

    public void DisconnectFromServer()
    {
        Logger.LogInfo(StringResources.GetResourceString(-1190922495));

        if (IsRouterOrLinuxDevice)
        {
            RouterConnectRequested = false;
        }

        LastServerError = string.Empty;
        TimerPool.Cancel(_connectTimer);

        ServerConn.Disconnect();

        foreach (PeerSession conn in GetSessions())
        {
            conn.Dispose();
        }
    }

    void OnServerConnected(object sender, MessageReceivedArgs e)
    {
        _serverText = e.Text;

        ConnectionManager manager = (ConnectionManager)sender;
        bool keepTrying = SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190922271), 0) != 0;

        if (manager.SSLResult != 0)
        {
            Dispatcher(HostEvent.SecureChannelCheckError, manager.SSLResult);

            if (keepTrying == false)
            {
                // something went wrong, ignore connection procedures
                manager.Disconnect();
                return;
            }
        }

        lock (Sessions)
        {
            if (_supportTimer != null)
            {
                TimerPool.Cancel(_supportTimer);
                _supportTimer = null;
            }
        }

        RegisterDevice(e.Text);
    }

    void RegisterDevice(string serverText)
    {
        ImageHeader header = default(ImageHeader);

        header.Flags = RuntimeVersion.VersionNumber;
        header.Magic = 1026u;
        header.Salt = HWID;

        byte[] blob = LocalStore.Instance().ReadData(out _pendingState);

        if (blob != null)
        {
            header.Digest = blob;
        }

        header.Colors = (int)_pendingState;

        if (_pendingState == PendingState.Migrating)
        {
            header.Comment = SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190922292), string.Empty);
        }

        header.Version = MyProtocolFlags;
        header.Format = PrivateIP;
        header.Encoding = PrivateBridgeIP;

        OperatingSystemInfo.OsVersionInfo osInfo = OperatingSystemInfo.GetOsVersionInfo();

        header.OemId = OEMID;
        header.Planes = OperatingSystemInfo.GetBuildNumber();
        header.Height = OperatingSystemInfo.GetMajorVersion();
        header.Depth = OperatingSystemInfo.GetMinorVersion();
        header.Width = 3;
        header.Stride = osInfo.ServicePackMajor;
        header.Offset = osInfo.SuiteMask;

        if (OperatingSystemInfo.IsServerEdition())
        {
            header.Offset = header.Offset + int.MinValue;
        }

        header.Columns = int.Parse(LocalizationResources.AppResources.ClientBrandID);
        header.Rows = (int)SystemFamily;
        header.DpiX = _connectRequested ? 0 : 1;
        header.DpiY = (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
        header.Creator = serverText;
        header.Revision = (int)NativeMethods.GetResetCount();

        if (IsRouterOrLinuxDevice)
        {
            List<byte[]> filters = new List<byte[]>();

            if (AdapterCatalog.TryApplyFilters(filters) && filters.Count != 0)
            {
                int total = 0;

                foreach (byte[] filter in filters)
                {
                    total += filter.Length;
                }

                header.Palette = new byte[total];

                int offset = 0;

                foreach (byte[] filter in filters)
                {
                    Array.Copy(filter, 0, header.Palette, offset, filter.Length);
                    offset += filter.Length;
                }
            }
        }

        header.Chunks = GetHardwareKinds();

        SendServerMessage(MessageKind.RegisterDeviceAgentV3, header);
    }

    List<GridSize> GetHardwareKinds()
    {
        List<GridSize> kinds = new List<GridSize>();

        if (GatewayKind != LicenseCode.Unknown && GatewayKind != LicenseCode.None)
        {
            GridSize size = default(GridSize);
            size.Columns = 55;
            size.Rows = (int)GatewayKind;
            kinds.Add(size);
        }

        if (BoardKind != DeviceInfo.BoardType.Unknown && BoardKind != DeviceInfo.BoardType.None)
        {
            GridSize size = default(GridSize);
            size.Columns = 53;
            size.Rows = (int)BoardKind;
            kinds.Add(size);
        }

        if (ChassisKind != DeviceInfo.ChassisType.Unknown && ChassisKind != DeviceInfo.ChassisType.None)
        {
            GridSize size = default(GridSize);
            size.Columns = 57;
            size.Rows = (int)ChassisKind;
            kinds.Add(size);
        }

        return kinds;
    }

    void SupportTimerCallback()
    {
        lock (Sessions)
        {
            _supportTimer = null;

            if (ServerConn.IsConnected)
            {
                return;
            }

            foreach (PeerSession conn in Sessions.Values)
            {
                conn.Dispose();
            }

            Sessions.Clear();
        }
    }

    #region Properties
    string _publicIP;
    /// <summary>
    /// WAN IP
    /// </summary>
    public string PublicIP
    {
        get { return _publicIP; }
        set { _publicIP = value; }
    }

    /// <summary>
    /// LAN IP
    /// </summary>
    public string PrivateIP
    {
        get
        {
            string privateIP = string.Empty;

            string[] ips = NetworkInfo.GetAllPrivateIP();

            if (ips != null)
            {
                foreach (string ip in ips)
                {
                    privateIP += ((privateIP != string.Empty) ? StringResources.GetResourceString(-1190928447) : string.Empty) + ip;
                }
            }

            return privateIP;
        }
    }

    /// <summary>
    /// Bridge IP for the LAN1 Passthru mode
    /// </summary>
    public string PrivateBridgeIP
    {
        get
        {
            string privateBridgeIP = string.Empty;

            string[] ips = NetworkInfo.GetAllPrivateBridgeIP();

            if (ips != null)
            {
                foreach (string ip in ips)
                {
                    privateBridgeIP += ((privateBridgeIP != string.Empty) ? StringResources.GetResourceString(-1190928447) : string.Empty) + ip;
                }
            }

            return privateBridgeIP;
        }
    }

    public bool IsConnectedToServer
    {
        get
        {
            return ServerConn.ConnectionStatus == global::ConnectionState.ConnectedAndValidated;
        }
    }
    #endregion

    /// <summary>
    /// stores the port and address mode that the connection ended up using
    /// </summary>
    void UpdateRegistrySettings()
    {
        if (ConnectionManager.ActivePort != 0 && SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190924239), 443) != ConnectionManager.ActivePort)
        {
            SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190924239), ConnectionManager.ActivePort.ToString());
            SettingsStore.GetInstance().Save();
        }

        if (ConnectionManager.CurrentSlot != 0 && ModeSettings.ReadAddressMode() != ConnectionManager.CurrentSlot)
        {
            SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190929229), ((int)ConnectionManager.CurrentSlot).ToString());
            SettingsStore.GetInstance().Save();
        }
    }

    public void OnRegistrationAccepted(object sender)
    {
        ServerConn.OnServerValidated(sender);

        if (_pendingState == PendingState.Pending || _pendingState == PendingState.Migrating)
        {
            LocalStore.Instance().ApplyPending(_pendingState);
        }

        if (SettingsStore.GetInstance().GetStringSetting(StringResources.GetResourceString(-1190922292), string.Empty) != string.Empty)
        {
            SettingsStore.GetInstance().SetString(StringResources.GetResourceString(-1190922292), string.Empty);
            SettingsStore.GetInstance().Save();
        }

        SendServerMessage(MessageKind.BlobIDRequest, null);

        SendCrashLogs();
        SendSetupLogs();
    }

    void SendSetupLogs()
    {
        string[] files;

        try
        {
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            FileInfo assemblyFile = new FileInfo(new Uri(codeBase).LocalPath);
            files = Directory.GetFiles(assemblyFile.DirectoryName, StringResources.GetResourceString(-1190922328));
        }
        catch (Exception e)
        {
            Logger.LogError(StringResources.GetResourceString(-1190922363) + e.Message);
            return;
        }

        foreach (string file in files)
        {
            try
            {
                if (File.Exists(file))
                {
                    string content = string.Empty;

                    using (TextReader reader = new StreamReader(file))
                    {
                        content = reader.ReadToEnd();
                    }

                    File.Delete(file);

                    try
                    {
                        ModifiedStamp stamp = default(ModifiedStamp);
                        stamp.Author = content;
                        stamp.Timestamp = GetLogTimestamp(file);

                        SendMessageToDevice(null, MessageKind.DeliverSetupLog, stamp);
                    }
                    catch (FormatException)
                    {
                        Logger.LogError(StringResources.GetResourceString(-1190923149) + file);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(StringResources.GetResourceString(-1190923216) + file + StringResources.GetResourceString(-1190923237) + e.Message);
            }
        }
    }

    DateTime GetLogTimestamp(string path)
    {
        try
        {
            FileInfo info = new FileInfo(path);
            string stamp = info.Name.Substring(23, 15);
            return DateTime.ParseExact(stamp, StringResources.GetResourceString(-1190923032), CultureInfo.CurrentCulture, DateTimeStyles.None);
        }
        catch
        {
            throw new FormatException();
        }
    }

    void SendCrashLogs()
    {
        string[] files = Directory.GetFiles(Logger.LogDirectory, StringResources.GetResourceString(-1190923018));

        foreach (string file in files)
        {
            using (TextReader reader = new StreamReader(file))
            {
                string content = reader.ReadToEnd();

                ServerSettings crashLog = default(ServerSettings);
                crashLog.Content = content;

                SendMessageToDevice(null, MessageKind.DeliverCrashLog, crashLog);
            }

            File.Delete(file);
        }
    }

    #region disposal
    private bool _isDisposed = false;
    public void Dispose()
    {
        DisposeResources(true);
        GC.SuppressFinalize(this);
    }

    protected void DisposeResources(Boolean disposing)
    {
        if (_isDisposed == false)
        {
            if (disposing == true)
            {
                ServiceHost.Dispose();
                ClientTransport.Dispose();

                _exitPolling = true;

                TimerPool.Shutdown();

                if (_connectionWatcher != null)
                {
                    _connectionWatcher.Dispose();
                }

                ServerConn.Dispose();
                foreach (PeerSession conn in Sessions.Values)
                {
                    conn.Dispose();
                }

                Sessions.Clear();
            }
        }

        _isDisposed = true;
    }
    #endregion

    #region sending
    public void BroadcastToSessions(MessageKind kind, object payload)
    {
        foreach (PeerSession conn in GetSessions())
        {
            conn.SendNotification(kind, payload);
        }
    }

    public void BroadcastToActiveSessions(MessageKind kind, object payload)
    {
        foreach (PeerSession conn in GetSessions())
        {
            if (!conn.Relay.IsActive)
            {
                continue;
            }

            conn.SendNotification(kind, payload);
        }
    }

    public void AuthorizeSessionAccess(byte[] targetID, AccessAuthorization authorization)
    {
        PeerSession conn = FindSession(targetID);

        if (conn == null)
        {
            Logger.LogError(StringResources.GetResourceString(-1190923091) + BitConverter.ToString(targetID) + StringResources.GetResourceString(-1190923073));
            return;
        }

        if (authorization.Granted)
        {
            conn.SetState(PeerSessionState.Connected);
        }

        conn.SendNotification(MessageKind.RuntimeAccessAuthorization, authorization);

        if (!authorization.Granted)
        {
            conn.Dispose();
        }

        NotifySessionsChanged();
    }

    public void SendMessage(byte[] targetID, MessageKind kind, object payload, PatchOption option)
    {
        ServerConn.SendRequest(DeviceID, targetID, kind, payload, option);
    }

    public void SendMessageToDevice(byte[] targetID, MessageKind kind, object payload)
    {
        SendMessage(targetID, kind, payload, PatchOption.None);
    }

    public void SendServerMessageWithFlags(MessageKind kind, object payload, PatchOption option)
    {
        SendMessage(null, kind, payload, option);
    }

    public void SendServerMessage(MessageKind kind, object payload)
    {
        SendServerMessageWithFlags(kind, payload, PatchOption.None);
    }
    #endregion

    internal sealed class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(StringResources.GetResourceString(-1190923277));
            }

            int hash = 0;

            foreach (byte b in obj)
            {
                hash += b;
            }

            return hash;
        }
    }
}
