/// <summary>
/// Holds X, Y, Width and Height as four integers.
/// </summary>
[Marker]
internal struct Rectangle2
	{
	[FieldOrder(0)]
	public int X;
	[FieldOrder(1)]
	public int Y;
	[FieldOrder(2)]
	public int Width;
	[FieldOrder(3)]
	public int Height;
	}
