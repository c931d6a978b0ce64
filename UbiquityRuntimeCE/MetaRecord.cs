/*
 * Describes a linked item by title, author, summary and URL, with a Start and End DateTimeOffset
 * span and a list of RouteDescriptor tags.
 */
using System;
using System.Collections.Generic;

[Marker]
internal struct MetaRecord 
	{
	[FieldOrder(0)]
	public string Title;
	[FieldOrder(1)]
	public string Author;
	[FieldOrder(2)]
	public string Summary;
	[FieldOrder(3)]
	public string Url;
	[FieldOrder(4)]
	public DateTimeOffset Start;
	[FieldOrder(5)]
	public DateTimeOffset End;
	[FieldOrder(6)]
	public List<RouteDescriptor> Tags;
	}
