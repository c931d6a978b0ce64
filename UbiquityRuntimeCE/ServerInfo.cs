/// <summary>
/// Describes a server by name, version string, host and port.
/// </summary>
[Marker]
internal struct ServerInfo
    {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public string Version;
    [FieldOrder(2)]
    public string Host;
    [FieldOrder(3)]
    public int Port;
    }
