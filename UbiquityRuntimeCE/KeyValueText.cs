[Marker]
internal struct KeyValueText {
    [FieldOrder(0)]
    public string Key;
    [FieldOrder(1)]
    public string Value;
}
