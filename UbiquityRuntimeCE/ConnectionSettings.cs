[Marker]
internal struct ConnectionSettings {
    [FieldOrder(0)]
    public int Id;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public string Host;
    [FieldOrder(3)]
    public string Path;
}
