/// <summary>
/// Pairs an int value with a flag that says whether it is set.
/// </summary>
[Marker]
internal struct OptionFlag
	{
	[FieldOrder(0)]
	public int Value;
	[FieldOrder(1)]
	public bool IsSet;
	}
