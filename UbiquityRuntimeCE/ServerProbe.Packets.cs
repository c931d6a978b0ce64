// The PCP request that ServerProbe sends and the answer it reads (after the probe magic and message type).
[Marker]
internal struct PacketHeader
{
    [FieldOrder(0)] public string TargetAddress;
    [FieldOrder(1)] public int TargetPort;
    [FieldOrder(2)] public int TransactionID;
}

[Marker]
internal struct ProcessInfo
{
    [FieldOrder(0)] public int TransactionID;
    [FieldOrder(1)] public string ExternalIPAddress;
    [FieldOrder(2)] public int ExternalPort;
}
