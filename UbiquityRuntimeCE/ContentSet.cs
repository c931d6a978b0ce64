/*
 * Bundles four typed lists with a Count field; nothing here keeps Count equal to the size of any
 * list.
 */
using System.Collections.Generic;

[Marker]
internal struct ContentSet
	{
	[FieldOrder(0)]
	public int Count;
	[FieldOrder(1)]
	public List<HostEntry> Pages;
	[FieldOrder(2)]
	public List<SessionRecord> Attachments;
	[FieldOrder(3)]
	public List<SessionInfo> Results;
	[FieldOrder(4)]
	public List<FieldEntry> Sections;
	}
