/*
 * Holds a Begin and End index together with a list of SourceLink entries.
 */
using System.Collections.Generic;

[Marker]
internal struct LinkGroup
	{
	[FieldOrder(0)]
	public int Begin;
	[FieldOrder(1)]
	public int End;
	[FieldOrder(2)]
	public List<SourceLink> Links;
	}
