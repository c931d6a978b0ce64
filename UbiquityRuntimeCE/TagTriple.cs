[Marker]
internal struct TagTriple {
    [FieldOrder(0)]
    public string Category;
    [FieldOrder(1)]
    public string Identifier;
    [FieldOrder(2)]
    public string Details;
}
