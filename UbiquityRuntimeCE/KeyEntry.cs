[Marker]
internal struct KeyEntry {
    [FieldOrder(0)]
    public byte[] Key;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public int Version;
    [FieldOrder(3)]
    public LinkStatus Entry;
    [FieldOrder(4)]
    public byte[] Checksum;
}
