[Marker]
internal struct PayloadRange {
    [FieldOrder(0)]
    public byte[] Payload;
    [FieldOrder(1)]
    public ConnectionFlags Range;
}
