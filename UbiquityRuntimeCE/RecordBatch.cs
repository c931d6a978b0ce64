using System.Collections.Generic;

[Marker]
internal struct RecordBatch {
    [FieldOrder(0)]
    public int Count;
    [FieldOrder(1)]
    public List<AuditRecord> Records;
}
