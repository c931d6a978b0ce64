/// <summary>
/// Pairs an integer index with a name.
/// </summary>
[Marker]
internal struct NameEntry
	{
	[FieldOrder(0)]
	public int Index;
	[FieldOrder(1)]
	public string Name;
	}
