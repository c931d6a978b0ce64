using System.Collections.Generic;

[Marker]
internal struct EntryCollection {
    [FieldOrder(0)]
    public List<ReportHeader> Entries;
    [FieldOrder(1)]
    public EntryOptions Options;
}
