/// <summary>
/// Wraps one prefix string; Text is null until set.
/// </summary>
[Marker]
internal struct Prefix
    {
    [FieldOrder(0)]
    public string Text;
    }
