using System;
using System.Collections.Generic;

[Marker]
internal struct GridLayout {
    [FieldOrder(0)]
    public int Rows;
    [FieldOrder(1)]
    public int Columns;
    [FieldOrder(2)]
    public GridSource Source;
    [FieldOrder(3)]
    public GridTarget Target;
    [FieldOrder(4)]
    public GridMode Mode;
    [FieldOrder(5)]
    public DateTimeOffset Kind;
    [FieldOrder(6)]
    public int Priority;
    [FieldOrder(7)]
    public List<string> Aliases;
}
