/*
 * Pairs an ace owner with a list of Keyword values.
 */
using System.Collections.Generic;
[Marker]
internal struct TagCollection
	{
	[FieldOrder(0)]
	public ace Owner;
	[FieldOrder(1)]
	public List<Keyword> Tags;
	}
