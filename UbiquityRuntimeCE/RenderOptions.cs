/// <summary>
/// Holds render width, height and depth, a theme name, foreground and background as ConnectionFlags
/// values, and an animation switch.
/// </summary>
[Marker]
internal struct RenderOptions
	{
	[FieldOrder(0)]
	public int Width;
	[FieldOrder(1)]
	public int Height;
	[FieldOrder(2)]
	public int Depth;
	[FieldOrder(3)]
	public string Theme;
	[FieldOrder(4)]
	public ConnectionFlags Foreground;
	[FieldOrder(5)]
	public ConnectionFlags Background;
	[FieldOrder(6)]
	public bool IsAnimated;
	}
