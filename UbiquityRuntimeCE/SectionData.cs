/*
 * Gives a section a title and keeps its items in an untyped ArrayList.
 */
using System.Collections;
[Marker]
internal struct SectionData
	{
	[FieldOrder(0)]
	public string Title;
	[FieldOrder(1)]
	public ArrayList Items;
	}
