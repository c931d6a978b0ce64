[Marker]
internal struct BufferSegment {
    [FieldOrder(0)]
    public byte[] Buffer;
    [FieldOrder(1)]
    public int Used;
}
