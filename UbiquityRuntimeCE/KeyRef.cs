/*
 * Holds a KeyValue copied by value, plus an index and a count.
 */
using System;
[Marker]
internal struct KeyRef
	{
	[FieldOrder(0)]
	public KeyValue Key;
	[FieldOrder(1)]
	public int Index;
	[FieldOrder(2)]
	public int Count;
	}
