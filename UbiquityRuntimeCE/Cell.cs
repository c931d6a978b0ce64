/// <summary>
/// Holds an f owner, an integer index and a Range that is copied by value.
/// </summary>
[Marker]
internal struct Cell
	{
	[FieldOrder(0)]
	public f Owner;
	[FieldOrder(1)]
	public int Index;
	[FieldOrder(2)]
	public Range Range;
	}
