/// <summary>
/// Wraps one int value in a marked struct, defaulting to 0.
/// </summary>
[Marker]
internal struct Handle
	{
	[FieldOrder(0)]
	public int Value;
	}
