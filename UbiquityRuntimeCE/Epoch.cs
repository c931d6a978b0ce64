/// <summary>
/// Wraps a single int value, defaulting to 0.
/// </summary>
[Marker]
internal struct Epoch
	{
	[FieldOrder(0)]
	public int Value;
	}
