/// <summary>
/// Describes a link by id, title, URL and relation text.
/// </summary>
[Marker]
internal struct SourceLink
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Title;
	[FieldOrder(2)]
	public string Url;
	[FieldOrder(3)]
	public string Relation;
	}
