/// <summary>
/// Names an element by a PathPair copied by value, plus a name and an index.
/// </summary>
[Marker]
internal struct ElementRef
	{
	[FieldOrder(0)]
	public PathPair Element;
	[FieldOrder(1)]
	public string Name;
	[FieldOrder(2)]
	public int Index;
	}
