/// <summary>
/// Holds a name, a value and an integer rank.
/// </summary>
[Marker]
internal struct Record
	{
	[FieldOrder(0)]
	public string Name;
	[FieldOrder(1)]
	public string Value;
	[FieldOrder(2)]
	public int Rank;
	}
