[Marker]
internal struct IsDirty
	{
	[FieldOrder(0)]
	public bool Value;
	}
