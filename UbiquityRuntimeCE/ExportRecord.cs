/*
 * Describes one exported item: id, data bytes, a Start and End DateTimeOffset span, and name,
 * path, type and description strings.
 */
using System;
[Marker]
internal struct ExportRecord
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public byte[] Data;
	[FieldOrder(2)]
	public DateTimeOffset Start;
	[FieldOrder(3)]
	public DateTimeOffset End;
	[FieldOrder(4)]
	public string Name;
	[FieldOrder(5)]
	public string Path;
	[FieldOrder(6)]
	public string Type;
	[FieldOrder(7)]
	public string Description;
	}
