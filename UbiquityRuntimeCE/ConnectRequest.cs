/// <summary>
/// Describes a connection request that carries file content with its name and content type, device
/// id bytes, an endpoint and session name, ownership and compression switches, a server instance
/// number and a ConnectionFlags value.
/// </summary>
[Marker]
internal struct ConnectRequest
    {
    [FieldOrder(0)]
    public byte[] Content;
    [FieldOrder(1)]
    public string FileName;
    [FieldOrder(2)]
    public string ContentType;
    [FieldOrder(3)]
    public byte[] DeviceID;
    [FieldOrder(4)]
    public string Endpoint;
    [FieldOrder(5)]
    public string SessionName;
    [FieldOrder(6)]
    public bool IsOwn;
    [FieldOrder(7)]
    public int ServerInstance;
    [FieldOrder(8)]
    public bool IsCompressed;
    [FieldOrder(9)]
    public ConnectionFlags Flags;
    }
