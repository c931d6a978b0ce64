[Marker]
internal struct ItemRef
	{
	[FieldOrder(0)]
	public CloseAssistanceResult Item;
	}
