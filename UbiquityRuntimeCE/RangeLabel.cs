[Marker]
internal struct RangeLabel {
    [FieldOrder(0)]
    public int Start;
    [FieldOrder(1)]
    public int End;
    [FieldOrder(2)]
    public string Label;
}
