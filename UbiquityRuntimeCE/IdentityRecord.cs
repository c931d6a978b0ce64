[Marker]
internal struct IdentityRecord {
    [FieldOrder(0)]
    public int Id;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public int Count;
}
