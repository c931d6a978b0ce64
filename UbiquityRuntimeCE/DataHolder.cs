[Marker]
internal struct DataHolder {
    [FieldOrder(0)]
    public byte[] Data;
}
