[Marker]
internal struct ServerProfile {
    [FieldOrder(0)]
    public byte[] Hash;
    [FieldOrder(1)]
    public string Signature;
    [FieldOrder(2)]
    public uint Size;
    [FieldOrder(3)]
    public uint Offset;
    [FieldOrder(4)]
    public uint Length;
    [FieldOrder(5)]
    public string Url;
    [FieldOrder(6)]
    public string UserName;
    [FieldOrder(7)]
    public string Password;
    [FieldOrder(8)]
    public string Domain;
    [FieldOrder(9)]
    public LicenseType Mode;
    [FieldOrder(10)]
    public bool Enabled;
}
