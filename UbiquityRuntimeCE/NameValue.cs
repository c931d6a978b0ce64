/// <summary>
/// Pairs a name string with a value string.
/// </summary>
[Marker]
internal struct NameValue
    {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public string Value;
    }
