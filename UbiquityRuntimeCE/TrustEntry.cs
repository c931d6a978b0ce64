[Marker]
internal struct TrustEntry {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public bool IsEnabled;
    [FieldOrder(2)]
    public string Host;
    [FieldOrder(3)]
    public string Domain;
    [FieldOrder(4)]
    public string Address;
    [FieldOrder(5)]
    public TrustMode Mode;
    [FieldOrder(6)]
    public bool IsTrusted;
    [FieldOrder(7)]
    public bool IsHidden;
    [FieldOrder(8)]
    public bool IsLocked;
}
