[Marker]
internal struct VersionInfo {
    [FieldOrder(0)]
    public int Version;
}
