/// <summary>
/// Wraps one int value in a marked struct, defaulting to 0.
/// </summary>
[Marker]
internal struct CheckSum
	{
	[FieldOrder(0)]
	public int Value;
	}
