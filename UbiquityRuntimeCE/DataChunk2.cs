[Marker]
internal struct DataChunk2 {
    [FieldOrder(0)]
    public byte[] Data;
}
