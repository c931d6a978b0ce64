using System;

[Marker]
internal struct RecordInfo {
    [FieldOrder(0)]
    public int Id;
    [FieldOrder(1)]
    public string Name;
    [FieldOrder(2)]
    public int Count;
    [FieldOrder(3)]
    public string Description;
    [FieldOrder(4)]
    public DateTime Created;
    [FieldOrder(5)]
    public DateTime Expires;
}
