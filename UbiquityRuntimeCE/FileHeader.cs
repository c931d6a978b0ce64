/// <summary>
/// Heads a file with an unsigned magic number, an int version, a name and an extension.
/// </summary>
[Marker]
internal struct FileHeader
	{
	[FieldOrder(0)]
	public uint Magic;
	[FieldOrder(1)]
	public int Version;
	[FieldOrder(2)]
	public string Name;
	[FieldOrder(3)]
	public string Extension;
	}
