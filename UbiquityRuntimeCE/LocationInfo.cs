[Marker]
internal struct LocationInfo {
    [FieldOrder(0)]
    public string Location;
}
