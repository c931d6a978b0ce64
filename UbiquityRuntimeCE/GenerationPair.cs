[Marker]
internal struct GenerationPair {
    [FieldOrder(0)]
    public int Generation;
    [FieldOrder(1)]
    public int Revision;
}
