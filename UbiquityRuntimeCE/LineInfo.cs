/// <summary>
/// Places a span by a qc position, a line, a column and a length.
/// </summary>
[Marker]
internal struct LineInfo
	{
	[FieldOrder(0)]
	public qc Position;
	[FieldOrder(1)]
	public int Line;
	[FieldOrder(2)]
	public int Column;
	[FieldOrder(3)]
	public int Length;
	}
