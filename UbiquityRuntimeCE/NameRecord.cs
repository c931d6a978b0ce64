/// <summary>
/// Pairs an integer id with a name.
/// </summary>
[Marker]
internal struct NameRecord
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Name;
	}
