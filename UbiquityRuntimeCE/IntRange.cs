[Marker]
internal struct IntRange {
    [FieldOrder(0)]
    public int Minimum;
    [FieldOrder(1)]
    public int Maximum;
}
