/// <summary>
/// Carries ViewLayout's six field types plus visibility, lock, rotation and selection, as ten
/// fields in its own order from 0 to 9.
/// </summary>
[Marker]
internal struct ViewState
	{
	[FieldOrder(0)]
	public int X;
	[FieldOrder(1)]
	public int Y;
	[FieldOrder(2)]
	public ServerAddress Origin;
	[FieldOrder(3)]
	public bool IsVisible;
	[FieldOrder(4)]
	public int Zoom;
	[FieldOrder(5)]
	public bool IsLocked;
	[FieldOrder(6)]
	public int Rotation;
	[FieldOrder(7)]
	public ServerAddress Anchor;
	[FieldOrder(8)]
	public bool IsSelected;
	[FieldOrder(9)]
	public RuleAction Layer;
	}
