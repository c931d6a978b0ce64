/*
 * Holds a count, a ConnectionFlags page value and an untyped item list.
 */
using System.Collections;
[Marker]
internal struct ResultSet
	{
	[FieldOrder(0)]
	public int Count;
	[FieldOrder(1)]
	public ConnectionFlags Page;
	[FieldOrder(2)]
	public ArrayList Items;
	}
