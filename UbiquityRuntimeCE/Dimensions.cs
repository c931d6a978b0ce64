/// <summary>
/// Holds width, height and depth as three independent integers.
/// </summary>
[Marker]
internal struct Dimensions
	{
	[FieldOrder(0)]
	public int Width;
	[FieldOrder(1)]
	public int Height;
	[FieldOrder(2)]
	public int Depth;
	}
