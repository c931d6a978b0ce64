[Marker]
internal struct TitleHolder {
    [FieldOrder(0)]
    public string Title;
}
