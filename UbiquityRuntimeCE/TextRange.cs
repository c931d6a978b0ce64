[Marker]
internal struct TextRange {
    [FieldOrder(0)]
    public TextCursor Cursor;
    [FieldOrder(1)]
    public int Start;
    [FieldOrder(2)]
    public int End;
}
