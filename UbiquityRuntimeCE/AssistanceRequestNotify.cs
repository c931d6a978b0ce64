using System;
[Marker]
internal struct AssistanceRequestNotify {
    [FieldOrder(0)]
    public byte[] Blob;
    [FieldOrder(1)]
    public DateTimeOffset RequestTime;
    [FieldOrder(2)]
    public string Title;
    [FieldOrder(3)]
    public string Address;
    [FieldOrder(4)]
    public string Token;
    [FieldOrder(5)]
    public bool IsEnabled;
    [FieldOrder(6)]
    public string Note;
}
