/// <summary>
/// Heads a report with an id, a title, a subtitle and published and archived switches.
/// </summary>
[Marker]
internal struct ReportHeader
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Title;
	[FieldOrder(2)]
	public string Subtitle;
	[FieldOrder(3)]
	public bool IsPublished;
	[FieldOrder(4)]
	public bool IsArchived;
	}
