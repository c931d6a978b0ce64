[Marker]
internal struct SchemeRealm {
    [FieldOrder(0)]
    public string Scheme;
    [FieldOrder(1)]
    public string Realm;
}
