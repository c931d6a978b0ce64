[Marker]
internal struct IndexHolder {
    [FieldOrder(0)]
    public int Index;
}
