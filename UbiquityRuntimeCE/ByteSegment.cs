[Marker]
internal struct ByteSegment {
    [FieldOrder(0)]
    public byte[] Buffer;
    [FieldOrder(1)]
    public int Offset;
    [FieldOrder(2)]
    public int Length;
}
