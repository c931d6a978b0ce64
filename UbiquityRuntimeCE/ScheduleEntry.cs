/*
 * Names a scheduled entry with start, end and last-modified DateTime values.
 */
using System;
[Marker]
internal struct ScheduleEntry
    {
    [FieldOrder(0)]
    public string Name;
    [FieldOrder(1)]
    public DateTime StartAt;
    [FieldOrder(2)]
    public DateTime EndAt;
    [FieldOrder(3)]
    public DateTime ModifiedAt;
    }
