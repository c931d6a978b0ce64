[Marker]
internal struct LabeledContent {
    [FieldOrder(0)]
    public string Label;
    [FieldOrder(1)]
    public byte[] Content;
}
