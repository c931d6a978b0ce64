/*
 * Holds a packet's id, header and body bytes, an Offset and Length, and name and type strings.
 */
using System;
[Marker]
internal struct PacketData
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public byte[] Header;
	[FieldOrder(2)]
	public byte[] Body;
	[FieldOrder(3)]
	public int Offset;
	[FieldOrder(4)]
	public int Length;
	[FieldOrder(5)]
	public string Name;
	[FieldOrder(6)]
	public string Type;
	}
