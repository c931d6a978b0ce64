/*
 * Records who modified something and the DateTime when.
 */
using System;
[Marker]
internal struct ModifiedStamp
	{
	[FieldOrder(0)]
	public string Author;
	[FieldOrder(1)]
	public DateTime Timestamp;
	}
