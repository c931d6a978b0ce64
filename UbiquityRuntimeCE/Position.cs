/// <summary>
/// Wraps one integer index, defaulting to 0.
/// </summary>
[Marker]
internal struct Position
	{
	[FieldOrder(0)]
	public int Index;
	}
