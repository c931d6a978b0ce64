/// <summary>
/// Places a window by X, Y, width, height and padding, with a ServerAddress origin and a name.
/// </summary>
[Marker]
internal struct WindowLayout
	{
	[FieldOrder(0)]
	public int X;
	[FieldOrder(1)]
	public int Y;
	[FieldOrder(2)]
	public int Width;
	[FieldOrder(3)]
	public int Height;
	[FieldOrder(4)]
	public int Padding;
	[FieldOrder(5)]
	public ServerAddress Origin;
	[FieldOrder(6)]
	public string Name;
	}
