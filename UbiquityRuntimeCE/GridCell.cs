[Marker]
internal struct GridCell {
    [FieldOrder(0)]
    public int Row;
    [FieldOrder(1)]
    public int Column;
}
