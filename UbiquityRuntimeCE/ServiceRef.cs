/// <summary>
/// Wraps a single au value in a marked struct.
/// </summary>
[Marker]
internal struct ServiceRef
	{
	[FieldOrder(0)]
	public au Service;
	}
