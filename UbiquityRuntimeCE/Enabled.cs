/// <summary>
/// Wraps one bool in a marked struct, so its default value is false.
/// </summary>
[Marker]
internal struct Enabled
	{
	[FieldOrder(0)]
	public bool Value;
	}
