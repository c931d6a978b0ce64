[Marker]
internal struct NameHolder {
    [FieldOrder(0)]
    public string Name;
}
