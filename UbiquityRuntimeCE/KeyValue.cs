/// <summary>
/// Pairs an integer key with a string value.
/// </summary>
[Marker]
internal struct KeyValue
    {
    [FieldOrder(0)]
    public int Key;
    [FieldOrder(1)]
    public string Value;
    }
