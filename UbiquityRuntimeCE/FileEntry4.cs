using System;

[Marker]
internal struct FileEntry4 {
    [FieldOrder(0)]
    public byte[] Key;
    [FieldOrder(1)]
    public string Label;
    [FieldOrder(2)]
    public bool IsRoot;
    [FieldOrder(3)]
    public bool IsLocked;
    [FieldOrder(4)]
    public bool IsHidden;
    [FieldOrder(5)]
    public RuleAction Owner;
    [FieldOrder(6)]
    public bool IsReadOnly;
    [FieldOrder(7)]
    public bool IsSystem;
    [FieldOrder(8)]
    public bool IsArchived;
    [FieldOrder(9)]
    public bool IsDeleted;
    [FieldOrder(10)]
    public DateTime Modified;
}
