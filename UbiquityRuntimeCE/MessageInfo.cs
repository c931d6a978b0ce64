using System;

[Marker]
internal struct MessageInfo {
    [FieldOrder(0)]
    public int Id;
    [FieldOrder(1)]
    public string Subject;
    [FieldOrder(2)]
    public string Body;
    [FieldOrder(3)]
    public DateTime Timestamp;
}
