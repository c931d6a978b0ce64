[Marker]
internal struct TargetPath {
    [FieldOrder(0)]
    public PathTarget Target;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public string Path;
}
