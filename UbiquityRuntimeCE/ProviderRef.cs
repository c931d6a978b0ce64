/// <summary>
/// Wraps a single rh value in a marked struct.
/// </summary>
[Marker]
internal struct ProviderRef
	{
	[FieldOrder(0)]
	public rh Provider;
	}
