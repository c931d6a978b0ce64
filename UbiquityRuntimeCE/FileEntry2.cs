/// <summary>
/// Describes a file by content bytes, name and path, a wj owner, hash text, length, flags and
/// revision; Length is stored apart from Content.
/// </summary>
[Marker]
internal struct FileEntry2
	{
	[FieldOrder(0)]
	public byte[] Content;
	[FieldOrder(1)]
	public string Name;
	[FieldOrder(2)]
	public string Path;
	[FieldOrder(3)]
	public wj Owner;
	[FieldOrder(4)]
	public string Hash;
	[FieldOrder(5)]
	public int Length;
	[FieldOrder(6)]
	public int Flags;
	[FieldOrder(7)]
	public int Revision;
	}
