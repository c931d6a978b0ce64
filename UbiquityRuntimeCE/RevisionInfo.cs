[Marker]
internal struct RevisionInfo {
    [FieldOrder(0)]
    public int Revision;
}
