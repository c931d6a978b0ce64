[Marker]
internal struct DeviceData {
    [FieldOrder(0)]
    public DeviceInfo Device;
    [FieldOrder(1)]
    public byte[] Data;
    [FieldOrder(2)]
    public int Offset;
}
