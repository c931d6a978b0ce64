/// <summary>
/// Holds one configuration entry: a LoginResult owner, an id, a key and value, a line and column
/// position with width and height, and section, scope, comment and source strings.
/// </summary>
[Marker]
internal struct ConfigRecord2
	{
	[FieldOrder(0)]
	public LoginResult Owner;
	[FieldOrder(1)]
	public int Id;
	[FieldOrder(2)]
	public string Key;
	[FieldOrder(3)]
	public string Value;
	[FieldOrder(4)]
	public int Line;
	[FieldOrder(5)]
	public int Column;
	[FieldOrder(6)]
	public int Width;
	[FieldOrder(7)]
	public int Height;
	[FieldOrder(8)]
	public string Section;
	[FieldOrder(9)]
	public string Scope;
	[FieldOrder(10)]
	public string Comment;
	[FieldOrder(11)]
	public string Source;
	}
