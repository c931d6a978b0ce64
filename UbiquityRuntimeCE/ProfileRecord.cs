[Marker]
internal struct ProfileRecord {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public int Kind;
    [FieldOrder(2)]
    public byte[] Data;
    [FieldOrder(3)]
    public uint Flags;
    [FieldOrder(4)]
    public uint Capacity;
    [FieldOrder(5)]
    public uint Offset;
    [FieldOrder(6)]
    public string Prefix;
    [FieldOrder(7)]
    public string Suffix;
    [FieldOrder(8)]
    public string Locale;
    [FieldOrder(9)]
    public string Region;
    [FieldOrder(10)]
    public LicenseType Mode;
    [FieldOrder(11)]
    public bool IsEnabled;
}
