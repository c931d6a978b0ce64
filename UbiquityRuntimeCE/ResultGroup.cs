/*
 * Holds a Count and a SessionInfo list that nothing here keeps equal.
 */
using System.Collections.Generic;

[Marker]
internal struct ResultGroup
	{
	[FieldOrder(0)]
	public int Count;
	[FieldOrder(1)]
	public List<SessionInfo> Results;
	}
