[Marker]
internal struct ExportResult {
    [FieldOrder(0)]
    public int Status;
}
