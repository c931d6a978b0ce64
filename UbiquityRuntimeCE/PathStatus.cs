[Marker]
internal struct PathStatus {
    [FieldOrder(0)]
    public string Path;
    [FieldOrder(1)]
    public PathStatusCode Status;
    [FieldOrder(2)]
    public int Attempts;
}
