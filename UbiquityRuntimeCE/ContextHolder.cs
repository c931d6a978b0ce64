/// <summary>
/// Wraps a single me value in a marked struct.
/// </summary>
[Marker]
internal struct ContextHolder
	{
	[FieldOrder(0)]
	public me Context;
	}
