/// <summary>
/// Places a view by X, Y and zoom, with ServerAddress origin and anchor values and a RuleAction
/// layer.
/// </summary>
[Marker]
internal struct ViewLayout
	{
	[FieldOrder(0)]
	public int X;
	[FieldOrder(1)]
	public int Y;
	[FieldOrder(2)]
	public ServerAddress Origin;
	[FieldOrder(3)]
	public int Zoom;
	[FieldOrder(4)]
	public ServerAddress Anchor;
	[FieldOrder(5)]
	public RuleAction Layer;
	}
