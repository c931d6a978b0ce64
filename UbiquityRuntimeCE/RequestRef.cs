/// <summary>
/// Wraps a single rk value in a marked struct.
/// </summary>
[Marker]
internal struct RequestRef
	{
	[FieldOrder(0)]
	public rk Request;
	}
