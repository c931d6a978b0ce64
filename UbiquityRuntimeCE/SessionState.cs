[Marker]
internal struct SessionState {
    [FieldOrder(0)]
    public ControlCommand Session;
    [FieldOrder(1)]
    public TunnelType Connection;
    [FieldOrder(2)]
    public int Generation;
    [FieldOrder(3)]
    public byte[] Secret;
    [FieldOrder(4)]
    public byte[] Digest;
    [FieldOrder(5)]
    public int Major;
    [FieldOrder(6)]
    public int Minor;
    [FieldOrder(7)]
    public int Build;
    [FieldOrder(8)]
    public int Revision;
    [FieldOrder(9)]
    public string Product;
    [FieldOrder(10)]
    public string Vendor;
}
