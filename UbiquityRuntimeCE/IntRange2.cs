[Marker]
internal struct IntRange2 {
    [FieldOrder(0)]
    public int Minimum;
    [FieldOrder(1)]
    public int Maximum;
}
