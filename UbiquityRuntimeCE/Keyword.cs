/// <summary>
/// Wraps one string in a marked struct; TagCollection keeps a list of these.
/// </summary>
[Marker]
internal struct Keyword
    {
    [FieldOrder(0)]
    public string Text;
    }
