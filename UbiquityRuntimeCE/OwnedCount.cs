[Marker]
internal struct OwnedCount {
    [FieldOrder(0)]
    public OwnerInfo Owner;
    [FieldOrder(1)]
    public int Count;
}
