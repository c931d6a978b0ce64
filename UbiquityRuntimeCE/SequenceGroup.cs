/*
 * Holds a Count and an untyped ArrayList of items, each set on its own.
 */
using System.Collections;
[Marker]
internal struct SequenceGroup
	{
	[FieldOrder(0)]
	public int Count;
	[FieldOrder(1)]
	public ArrayList Items;
	}
