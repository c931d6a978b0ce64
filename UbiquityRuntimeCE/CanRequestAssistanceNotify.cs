/// <summary>
/// Wraps one bool in its own marked struct, so its default value is false.
/// </summary>
[Marker]
internal struct CanRequestAssistanceNotify
	{
	[FieldOrder(0)]
	public bool Value;
	}
