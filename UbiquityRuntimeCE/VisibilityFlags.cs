[Marker]
internal struct VisibilityFlags {
    [FieldOrder(0)]
    public bool IsVisible;
    [FieldOrder(1)]
    public bool IsEnabled;
}
