/// <summary>
/// Names a range with start, end and line integers.
/// </summary>
[Marker]
internal struct SourceRange
    {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public int Start;
    [FieldOrder(2)]
    public int End;
    [FieldOrder(3)]
    public int Line;
    }
