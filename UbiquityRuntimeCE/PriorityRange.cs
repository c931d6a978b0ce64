[Marker]
internal struct PriorityRange {
    [FieldOrder(0)]
    public IndexRange Range;
    [FieldOrder(1)]
    public int Priority;
}
