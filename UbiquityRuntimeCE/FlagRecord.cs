/// <summary>
/// Pairs an id with a ToggleFlags value that is copied into the record.
/// </summary>
[Marker]
internal struct FlagRecord
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public ToggleFlags Flags;
	}
