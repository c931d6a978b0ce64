[Marker]
internal struct FailureInfo {
    [FieldOrder(0)]
    public int Code;
    [FieldOrder(1)]
    public bool IsFatal;
    [FieldOrder(2)]
    public string Message;
}
