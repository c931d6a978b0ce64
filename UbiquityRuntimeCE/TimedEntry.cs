/*
 * Holds an id and a name stamped with a DateTime.
 */
using System;
[Marker]
internal struct TimedEntry
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Name;
	[FieldOrder(2)]
	public DateTime Timestamp;
	}
