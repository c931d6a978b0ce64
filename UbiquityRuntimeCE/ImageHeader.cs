/*
 * Heads an image in twenty-six fields ordered 0 to 25: unsigned magic, version and flags, salt and
 * digest bytes, format and encoding, geometry and stride, offset and length, colour count and
 * palette, comment, resolution, creator and revision, a GridSize chunk list, a long total size and
 * an OEM id.
 */
using System.Collections.Generic;

[Marker]
internal struct ImageHeader
	{
	[FieldOrder(0)]
	public uint Magic;
	[FieldOrder(1)]
	public uint Version;
	[FieldOrder(2)]
	public uint Flags;
	[FieldOrder(3)]
	public byte[] Salt;
	[FieldOrder(4)]
	public byte[] Digest;
	[FieldOrder(5)]
	public string Format;
	[FieldOrder(6)]
	public string Encoding;
	[FieldOrder(7)]
	public int Width;
	[FieldOrder(8)]
	public int Height;
	[FieldOrder(9)]
	public int Depth;
	[FieldOrder(10)]
	public int Planes;
	[FieldOrder(11)]
	public int Stride;
	[FieldOrder(12)]
	public int Offset;
	[FieldOrder(13)]
	public int Length;
	[FieldOrder(14)]
	public int Rows;
	[FieldOrder(15)]
	public int Columns;
	[FieldOrder(16)]
	public int Colors;
	[FieldOrder(17)]
	public byte[] Palette;
	[FieldOrder(18)]
	public string Comment;
	[FieldOrder(19)]
	public int DpiX;
	[FieldOrder(20)]
	public int DpiY;
	[FieldOrder(21)]
	public string Creator;
	[FieldOrder(22)]
	public int Revision;
	[FieldOrder(23)]
	public List<GridSize> Chunks;
	[FieldOrder(24)]
	public long Size;
	[FieldOrder(25)]
	public int OemId;
	}
