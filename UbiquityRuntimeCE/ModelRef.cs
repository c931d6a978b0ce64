/// <summary>
/// Wraps a single vl value in a marked struct.
/// </summary>
[Marker]
internal struct ModelRef
	{
	[FieldOrder(0)]
	public vl Model;
	}
