[Marker]
internal struct KeyPair {
    [FieldOrder(0)]
    public int Index;
    [FieldOrder(1)]
    public ConnectionFlags First;
    [FieldOrder(2)]
    public ConnectionFlags Second;
}
