[Marker]
internal struct Revision2
	{
	[FieldOrder(0)]
	public int Value;
	}
