/*
 * Groups a gt owner with GridLayout and ItemInfo lists, both null until assigned.
 */
using System.Collections.Generic;

[Marker]
internal struct ItemBundle
	{
	[FieldOrder(0)]
	public gt Owner;
	[FieldOrder(1)]
	public List<GridLayout> Entries;
	[FieldOrder(2)]
	public List<ItemInfo> Infos;
	}
