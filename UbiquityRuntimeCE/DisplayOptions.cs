[Marker]
internal struct DisplayOptions {
    [FieldOrder(0)]
    public bool IsActive;
    [FieldOrder(1)]
    public int Rows;
    [FieldOrder(2)]
    public int Columns;
    [FieldOrder(3)]
    public int Depth;
    [FieldOrder(4)]
    public uint Flags;
    [FieldOrder(5)]
    public int Minimum;
    [FieldOrder(6)]
    public int Maximum;
    [FieldOrder(7)]
    public int Step;
}
