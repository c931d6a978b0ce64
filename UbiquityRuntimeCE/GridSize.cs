[Marker]
internal struct GridSize {
    [FieldOrder(0)]
    public int Columns;
    [FieldOrder(1)]
    public int Rows;
}
