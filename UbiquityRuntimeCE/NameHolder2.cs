[Marker]
internal struct NameHolder2 {
    [FieldOrder(0)]
    public string Name;
}
