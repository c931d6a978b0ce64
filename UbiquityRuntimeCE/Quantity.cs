/// <summary>
/// Wraps one integer amount, defaulting to 0.
/// </summary>
[Marker]
internal struct Quantity
	{
	[FieldOrder(0)]
	public int Amount;
	}
