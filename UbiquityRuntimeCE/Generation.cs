/// <summary>
/// Wraps one int value in a marked struct, defaulting to 0.
/// </summary>
[Marker]
internal struct Generation
	{
	[FieldOrder(0)]
	public int Value;
	}
