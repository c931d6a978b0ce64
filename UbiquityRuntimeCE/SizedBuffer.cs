[Marker]
internal struct SizedBuffer {
    [FieldOrder(0)]
    public byte[] Buffer;
    [FieldOrder(1)]
    public int Size;
}
