[Marker]
internal struct RecordHolder {
    [FieldOrder(0)]
    public StoredRecord Record;
}
