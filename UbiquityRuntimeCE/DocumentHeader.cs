/// <summary>
/// Heads a document with unsigned magic and version numbers, a salt byte array, a title, page count
/// and revision, then eight descriptive strings from author through encoding.
/// </summary>
[Marker]
internal struct DocumentHeader
	{
	[FieldOrder(0)]
	public uint Magic;
	[FieldOrder(1)]
	public uint Version;
	[FieldOrder(2)]
	public byte[] Salt;
	[FieldOrder(3)]
	public string Title;
	[FieldOrder(4)]
	public int PageCount;
	[FieldOrder(5)]
	public int Revision;
	[FieldOrder(6)]
	public string Author;
	[FieldOrder(7)]
	public string Subject;
	[FieldOrder(8)]
	public string Keywords;
	[FieldOrder(9)]
	public string Producer;
	[FieldOrder(10)]
	public string Creator;
	[FieldOrder(11)]
	public string Language;
	[FieldOrder(12)]
	public string Encoding;
	}
