/// <summary>
/// Wraps one string in a marked struct; Text is null until set.
/// </summary>
[Marker]
internal struct Message2
    {
    [FieldOrder(0)]
    public string Text;
    }
