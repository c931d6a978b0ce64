/// <summary>
/// Pairs an active switch with a count; the default is inactive with a count of 0.
/// </summary>
[Marker]
internal struct CounterState
	{
	[FieldOrder(0)]
	public bool IsActive;
	[FieldOrder(1)]
	public int Count;
	}
