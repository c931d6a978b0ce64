[Marker]
internal struct AccountProfile {
    [FieldOrder(0)]
    public RuleAction Owner;
    [FieldOrder(1)]
    public UserProfile Profile;
    [FieldOrder(2)]
    public AccountInfo Account;
    [FieldOrder(3)]
    public byte[] Modulus;
    [FieldOrder(4)]
    public byte[] Exponent;
    [FieldOrder(5)]
    public uint Minimum;
    [FieldOrder(6)]
    public uint Maximum;
    [FieldOrder(7)]
    public AddressSubnet Range;
    [FieldOrder(8)]
    public uint Numerator;
    [FieldOrder(9)]
    public uint Denominator;
    [FieldOrder(10)]
    public AddressSubnet Limit;
    [FieldOrder(11)]
    public ushort Width;
    [FieldOrder(12)]
    public ushort Height;
    [FieldOrder(13)]
    public ushort Depth;
    [FieldOrder(14)]
    public ushort Stride;
}
