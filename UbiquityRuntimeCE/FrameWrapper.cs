/// <summary>
/// Embeds a Frame by value, with an index and a count beside it.
/// </summary>
[Marker]
internal struct FrameWrapper
	{
	[FieldOrder(0)]
	public Frame Frame;
	[FieldOrder(1)]
	public int Index;
	[FieldOrder(2)]
	public int Count;
	}
