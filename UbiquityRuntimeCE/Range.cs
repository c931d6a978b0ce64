/// <summary>
/// Holds start and end indexes with a label; nothing here orders the two indexes.
/// </summary>
[Marker]
internal struct Range
	{
	[FieldOrder(0)]
	public int StartIndex;
	[FieldOrder(1)]
	public int EndIndex;
	[FieldOrder(2)]
	public string Label;
	}
