/// <summary>
/// Pairs a text value with a flag that says whether it is set.
/// </summary>
[Marker]
internal struct ValueFlag
	{
	[FieldOrder(0)]
	public string Text;
	[FieldOrder(1)]
	public bool IsSet;
	}
