/*
 * Holds a name, a category and a list of tag strings.
 */
using System.Collections.Generic;

[Marker]
internal struct TagSet
	{
	[FieldOrder(0)]
	public string Name;
	[FieldOrder(1)]
	public string Category;
	[FieldOrder(2)]
	public List<string> Tags;
	}
