[Marker]
internal struct PermissionsNotify {
    [FieldOrder(0)]
    public byte[] DeviceID;
    [FieldOrder(1)]
    public ConnectionFlags Flags;
}
