/// <summary>
/// Holds a build number together with channel and notes strings.
/// </summary>
[Marker]
internal struct ReleaseInfo
	{
	[FieldOrder(0)]
	public int Build;
	[FieldOrder(1)]
	public string Channel;
	[FieldOrder(2)]
	public string Notes;
	}
