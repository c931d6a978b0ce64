/// <summary>
/// Describes one archive entry with three unsigned 32-bit numbers, its raw bytes, a name and a
/// path.
/// </summary>
[Marker]
internal struct ArchiveEntry
	{
	[FieldOrder(0)]
	public uint Offset;
	[FieldOrder(1)]
	public uint Length;
	[FieldOrder(2)]
	public uint Checksum;
	[FieldOrder(3)]
	public byte[] Data;
	[FieldOrder(4)]
	public string Name;
	[FieldOrder(5)]
	public string Path;
	}
