[Marker]
internal struct KeyValuePair2 {
    [FieldOrder(0)]
    public string Key;
    [FieldOrder(1)]
    public string Value;
}
