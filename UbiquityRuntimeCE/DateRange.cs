/*
 * Holds Start and End DateTime values; nothing here requires Start to precede End.
 */
using System;
[Marker]
internal struct DateRange
    {
    [FieldOrder(0)]
    public DateTime Start;
    [FieldOrder(1)]
    public DateTime End;
    }
