[Marker]
internal struct StoredRecord {
    [FieldOrder(0)]
    public byte[] Data;
    [FieldOrder(1)]
    public int Version;
    [FieldOrder(2)]
    public string Name;
    [FieldOrder(3)]
    public string Path;
    [FieldOrder(4)]
    public int Length;
    [FieldOrder(5)]
    public uint Crc;
    [FieldOrder(6)]
    public int Flags;
}
