/*
 * Records one log line: level, category, message, an av origin and a timestamp.
 */
using System;
[Marker]
internal struct LogEntry
	{
	[FieldOrder(0)]
	public int Level;
	[FieldOrder(1)]
	public string Category;
	[FieldOrder(2)]
	public string Message;
	[FieldOrder(3)]
	public av Origin;
	[FieldOrder(4)]
	public DateTime Timestamp;
	}
