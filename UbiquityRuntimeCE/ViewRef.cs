/// <summary>
/// Wraps one View field of type cq.
/// </summary>
[Marker]
internal struct ViewRef
	{
	[FieldOrder(0)]
	public cq View;
	}
