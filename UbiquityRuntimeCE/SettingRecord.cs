[Marker]
internal struct SettingRecord {
    [FieldOrder(0)]
    public byte[] Key;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public int Width;
    [FieldOrder(3)]
    public int Height;
    [FieldOrder(4)]
    public string Owner;
    [FieldOrder(5)]
    public string Location;
}
