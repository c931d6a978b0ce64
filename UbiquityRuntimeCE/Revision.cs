/// <summary>
/// Wraps one int value, defaulting to 0.
/// </summary>
[Marker]
internal struct Revision
	{
	[FieldOrder(0)]
	public int Value;
	}
