/*
 * Holds a Size and an untyped ArrayList of entries, each set on its own.
 */
using System.Collections;
[Marker]
internal struct Group
	{
	[FieldOrder(0)]
	public int Size;
	[FieldOrder(1)]
	public ArrayList Entries;
	}
