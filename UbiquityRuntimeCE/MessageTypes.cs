using System;
using System.Collections.Generic;

// Enums and payload structs of the device/server protocol that the message structs and SupportClient use.

internal enum MessageKind : int
{
    None = 0,
    RegisterDeviceAgentV3 = 1,
    RegisterDeviceReply = 2,
    ServerDevicePing = 3,
    DeviceServerPong = 4,
    UpdateIPV2 = 5,
    ConnectRequest = 6,
    ConnectReply = 7,
    Title = 8,
    ServerCommand = 9,
    RuntimeAccessAuthorization = 10,
    DropSupervisorConnectionNotify = 11,
    SupervisorListNotify = 12,
    DeviceNameNotify = 13,
    EditDeviceReply = 14,
    DeviceRegistrationInfo = 15,
    RegisterDeviceAccountNotify = 16,
    UpdateUserPermissionsNotify = 17,
    DeviceConfigurationNotify = 18,
    NetworkControl = 19,
    BlobIDRequest = 20,
    BlobIDReply = 21,
    AnonymousPasswordChangeRequest = 22,
    AnonymousPasswordChangeReply = 23,
    DeviceOpenRequestAssistanceRequest = 24,
    DeviceOpenRequestAssistanceReply = 25,
    DeviceCloseRequestedAssistanceRequest = 26,
    DeviceCloseRequestedAssistanceReply = 27,
    RequestAssistanceNotify = 28,
    DeviceCanRequestAssistanceNotify = 29,
    DeviceRequireInfoForAssistanceRequestNotify = 30,
    ConnectionLogsExportRequest = 31,
    ConnectionLogsExportReply = 32,
    RegisterLicenseSNReply = 33,
    RegisterMultiLicenseSNRequest = 34,
    RegisterMultiLicenseSNReply = 35,
    DeliverCrashLog = 36,
    DeliverSetupLog = 37,
    AnonymousMigrationGetSerialNumberRequest = 38,
    AnonymousMigrationGetSerialNumberReply = 39,
    AnonymousMigrationChangeConfigurationRequest = 40,
    AnonymousMigrationChangeConfigurationReply = 41,
    AnonymousMigrationChangeConfigurationAcknowledge = 42,
    KeepAlive = 43,
    Data = 44,
}

internal enum LicenseType : int { Undefined = 0, Basic = 1, Pro = 2, ProR = 3 }

internal enum LicenseCode : int
{
    None = 0, Unknown = 1, Basic = 2, BasicExtended = 3, BasicOem = 4, Pro = 5, ProExtended = 6, ProOem = 7,
    ProR = 8, ProRExtended = 9, ProROem = 10,
}

// System family of the device image (read from the device information block).
internal enum SystemFamily : int
{
    Unknown = 0, EnglishUS = 1, ChineseTaiwan = 2, Router = 10, RouterV2 = 11, RouterV3 = 12, RouterV4 = 13, UbiquityRouter = 14,
    HMI50 = 20, Rt50_WebPanel = 21, HMI55 = 22, WP55 = 23, HMI60 = 24, HMI80 = 25, HMI100 = 26, WP100 = 27, CMEEPanel = 28, DT20 = 29,
}

[Flags]
internal enum ConnectionFlags : int
{
    None = 0, RemoteDesktop = 1, FileTransfer = 2, NetworkDrive = 4, Printer = 8, LanAccess = 16, UsbAccess = 32, SerialAccess = 64, Assistance = 128,
}

internal enum PatchOption : int { None = 0, Compress = 1 }
internal enum PatchFlag : int { None = 0, Compress = 1 }
internal enum ExportStatus : int { None = 0, Confirm = 1, Warning = 2, Error = 3 }
internal enum CloseAssistanceResult : int { Closed = 0, NotRequested = 1, Failed = 2 }
internal enum CommandKind : int { Query = 0, Start = 1, Stop = 2, Started = 3, Stopped = 4, AlreadyRunning = 5, PortInUse = 6, CreateConnectionFailed = 7 }
internal enum RuleAction : int { Deny = 0, Allow = 1 }
internal enum AddressSubnet : int { None = 0, Single = 1, Range = 2, Subnet = 3 }
internal enum EndpointKind : int { Device = 0, Supervisor = 1, Server = 2 }
internal enum AccessAuthorizationKind : int { Denied = 0, Granted = 1 }
internal enum LinkStatus : int { DISCONNECTED = 0, CONNECTED = 1 }
internal enum ResultCode : int { Unknown = 0, PCPsvrstatus = 1, SvrNoResponse = 2, sNAT = 3, pNAT = 4, CfQOS = 5, CfNOAT = 6, INVALIDSvr = 7 }

// Field types of message structs that only carry a value.
internal enum AccountInfo : int { None = 0 }
internal enum BundleConfig : int { None = 0 }
internal enum CertificateProfile : int { None = 0 }
internal enum ChannelItem : int { None = 0 }
internal enum ChunkItem : int { None = 0 }
internal enum ClientDataSet : int { None = 0 }
internal enum ClientState : int { None = 0 }
internal enum ContainerHeader : int { None = 0 }
internal enum ControlCommand : int { None = 0 }
internal enum EntryOptions : int { None = 0 }
internal enum FieldEntry : int { None = 0 }
internal enum GridMode : int { None = 0 }
internal enum GridSource : int { None = 0 }
internal enum GridTarget : int { None = 0 }
internal enum HistoryEntry : int { None = 0 }
internal enum HostEntry : int { None = 0 }
internal enum OwnerInfo : int { None = 0 }
internal enum PathStatusCode : int { None = 0 }
internal enum PathTarget : int { None = 0 }
internal enum PolicyKind : int { None = 0 }
internal enum PolicyOwner : int { None = 0 }
internal enum RemoteCommandKind : int { None = 0 }
internal enum RemoteSessionInfo : int { None = 0 }
internal enum RequestMessage : int { None = 0 }
internal enum ResponseMessage : int { None = 0 }
internal enum ServerAddress : int { None = 0 }
internal enum SessionInfo : int { None = 0 }
internal enum SessionRecord : int { None = 0 }
internal enum TextCursor : int { None = 0 }
internal enum TrustMode : int { None = 0 }
internal enum TunnelType : int { None = 0 }
internal enum ValueHolder : int { None = 0 }
internal enum aam : int { None = 0 }
internal enum ace : int { None = 0 }
internal enum acw : int { None = 0 }
internal enum afu : int { None = 0 }
internal enum age : int { None = 0 }
internal enum agu : int { None = 0 }
internal enum au : int { None = 0 }
internal enum av : int { None = 0 }
internal enum bc : int { None = 0 }
internal enum br : int { None = 0 }
internal enum cq : int { None = 0 }
internal enum f : int { None = 0 }
internal enum gh : int { None = 0 }
internal enum gt : int { None = 0 }
internal enum gx : int { None = 0 }
internal enum lv : int { None = 0 }
internal enum me : int { None = 0 }
internal enum ns : int { None = 0 }
internal enum ps : int { None = 0 }
internal enum pt : int { None = 0 }
internal enum qc : int { None = 0 }
internal enum rh : int { None = 0 }
internal enum rk : int { None = 0 }
internal enum ue : int { None = 0 }
internal enum vl : int { None = 0 }
internal enum wj : int { None = 0 }

// Frame of one message: header (length, kind, source and target ids) and payload.
internal struct RecordEnvelope
{
    public NativeBuffer Header;
    public byte[] Payload;
}

[Marker]
internal struct ProtocolMessage
{
    [FieldOrder(0)] public EndpointKind Kind;
    [FieldOrder(1)] public byte[] DeviceID;
    [FieldOrder(2)] public string DeviceName;
    [FieldOrder(3)] public string PrivateIP;
    [FieldOrder(4)] public string PrivateBridgeIP;
    [FieldOrder(5)] public string PublicIP;
    [FieldOrder(6)] public bool IsOwn;
    [FieldOrder(7)] public int Reserved;
    [FieldOrder(8)] public uint ProtocolFlags;
    [FieldOrder(9)] public uint ProtocolVersion;
    [FieldOrder(10)] public uint Version;
    [FieldOrder(11)] public int ServerInstance;
}

[Marker]
internal struct Identity
{
    [FieldOrder(0)] public string Alias;
    [FieldOrder(1)] public string DisplayName;
}

[Marker]
internal struct AnonymousCredentials
{
    [FieldOrder(0)] public string Login;
    [FieldOrder(1)] public string Password;
}

[Marker]
internal struct BytesHolder
{
    [FieldOrder(0)] public byte[] Data;
}

[Marker]
internal struct EditDeviceReplyMessage
{
    [FieldOrder(0)] public byte[] DeviceID;
    [FieldOrder(1)] public string DeviceName;
}

[Marker]
internal struct ReplyWrapper
{
    [FieldOrder(0)] public int Reply;
}

[Marker]
internal struct FlagWrapper
{
    [FieldOrder(0)] public bool Value;
}

[Marker]
internal struct SerialNumberRequest
{
    [FieldOrder(0)] public string SerialNumber;
}

[Marker]
internal struct ServerSettings
{
    [FieldOrder(0)] public string Content;
}

[Marker]
internal struct FileChunk
{
    [FieldOrder(0)] public byte[] DeviceID;
    [FieldOrder(1)] public List<string> Entries;
}

[Marker]
internal struct StringListHolder
{
    [FieldOrder(0)] public List<string> Items;
}

[Marker]
internal struct AccessAuthorization
{
    [FieldOrder(0)] public bool Granted;
    [FieldOrder(1)] public byte[] DeviceId;
}

[Marker]
internal struct ConfigRecord
{
    [FieldOrder(0)] public int ConnectedDeviceID;
    [FieldOrder(1)] public string Login;
    [FieldOrder(2)] public string Password;
    [FieldOrder(3)] public bool LogEnabled;
    [FieldOrder(4)] public bool RequireInfoForAssistanceRequest;
    [FieldOrder(5)] public bool CanRequestAssistance;
    [FieldOrder(6)] public bool AssistanceRequested;
}

[Marker]
internal struct ServerConnectionInfo
{
    [FieldOrder(0)] public LoginResult Reply;
    [FieldOrder(1)] public int DomainID;
    [FieldOrder(2)] public byte[] DeviceID;
    [FieldOrder(3)] public string DeviceName;
    [FieldOrder(4)] public bool LogEnabled;
    [FieldOrder(5)] public byte[] BlobData;
    [FieldOrder(6)] public int MessageLimit;
    [FieldOrder(7)] public int ConnectionTimeout;
    [FieldOrder(8)] public string AnonymousID;
    [FieldOrder(9)] public string AnonymousPassword;
    [FieldOrder(10)] public bool AssistanceRequested;
    [FieldOrder(11)] public bool CanRequestAssistance;
    [FieldOrder(12)] public bool RequireInfoForAssistanceRequest;
    [FieldOrder(13)] public string SourceIPAddr;
    [FieldOrder(14)] public string PrimaryServer;
    [FieldOrder(15)] public string SecondaryServer;
}

// State of the supervisor sessions as the form shows it.
internal struct SupervisorSessionState
{
    public SessionHandle State;
    public int Sequence;
    public uint Flags;
    public bool IsAuthenticated;
    public byte[] DeviceId;
}

internal enum SessionHandle : int { Idle = 0, Active = 1, Stalled = 2 }
internal enum PeerSessionState : int { None = 0, Pending = 1, Connected = 2, Closed = 3 }
internal enum PendingState : int { None = 0, Pending = 1, Migrating = 2 }
internal enum HostState : int { OnDemand = 0, Always = 1, DigitalInput = 2, Never = 3 }
internal enum RouterLedState : int { Unknown = 0, Disconnected = 1, Connecting = 2, Anonymous = 3, Registered = 4, NotRegistered = 5, AccountConflict = 6 }
internal enum BusCommand : int { Startup = 1, Poll = 2, ConnectionState = 3, SessionsActive = 4 }

// The handlers of a transport (TransportBase): its results and its cached messages.
internal delegate void ResultHandler(object sender, ProgressEventArgs e);
internal delegate void MessageHandler(string message);
