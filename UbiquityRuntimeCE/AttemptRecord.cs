[Marker]
internal struct AttemptRecord {
    [FieldOrder(0)]
    public RemoteSessionInfo Descriptor;
    [FieldOrder(1)]
    public int Attempts;
}
