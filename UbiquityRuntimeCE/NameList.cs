/*
 * Holds a list of names together with a br source value.
 */
using System.Collections.Generic; 

[Marker]
internal struct NameList
	{
	[FieldOrder(0)]
	public List<string> Names;
	[FieldOrder(1)]
	public br Source;
	}
