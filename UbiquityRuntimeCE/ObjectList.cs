/*
 * Wraps one untyped ArrayList, so any object can be added to it.
 */
using System.Collections;
[Marker]
internal struct ObjectList
	{
	[FieldOrder(0)]
	public ArrayList Items;
	}
