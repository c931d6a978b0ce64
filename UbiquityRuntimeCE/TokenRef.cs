/// <summary>
/// Wraps a single pt value in a marked struct.
/// </summary>
[Marker]
internal struct TokenRef
    {
    [FieldOrder(0)]
    public pt Provider;
    }
