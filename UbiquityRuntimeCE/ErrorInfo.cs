[Marker]
internal struct ErrorInfo {
    [FieldOrder(0)]
    public int Code;
    [FieldOrder(1)]
    public string Text;
}
