/// <summary>
/// Pairs a source path string with a destination string.
/// </summary>
[Marker]
internal struct PathPair
	{
	[FieldOrder(0)]
	public string Source;
	[FieldOrder(1)]
	public string Destination;
	}
