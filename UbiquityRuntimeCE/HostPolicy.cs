[Marker]
internal struct HostPolicy {
    [FieldOrder(0)]
    public string HostName;
    [FieldOrder(1)]
    public string DisplayName;
    [FieldOrder(2)]
    public int Port;
    [FieldOrder(3)]
    public PolicyKind Policy;
    [FieldOrder(4)]
    public bool IsSecure;
    [FieldOrder(5)]
    public int Retries;
    [FieldOrder(6)]
    public long CreatedTicks;
    [FieldOrder(7)]
    public long ExpiresTicks;
    [FieldOrder(8)]
    public byte[] Payload;
    [FieldOrder(9)]
    public PolicyOwner Owner;
}
