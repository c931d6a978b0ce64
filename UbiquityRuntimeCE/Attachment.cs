[Marker]
internal struct Attachment
    {
    [FieldOrder(0)]
    public byte[] Content;
    [FieldOrder(1)]
    public string FileName;
    [FieldOrder(2)]
    public string ContentType;
    [FieldOrder(3)]
    public byte[] Checksum;
    [FieldOrder(4)]
    public string Description;
    [FieldOrder(5)]
    public string Owner;
    [FieldOrder(6)]
    public bool IsInline;
    [FieldOrder(7)]
    public int Size;
    [FieldOrder(8)]
    public bool IsCompressed;
    [FieldOrder(9)]
    public ConnectionFlags Location;
    }
