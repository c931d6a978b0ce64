/*
 * Wraps one list of BufferSegment items, which is null until assigned.
 */
using System.Collections.Generic;

[Marker]
internal struct ItemCollection
	{
	[FieldOrder(0)]
	public List<BufferSegment> Items;
	}
