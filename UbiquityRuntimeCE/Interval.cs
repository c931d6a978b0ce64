/// <summary>
/// Holds Start and End integers; nothing here requires Start to be no greater than End.
/// </summary>
[Marker]
internal struct Interval
	{
	[FieldOrder(0)]
	public int Start;
	[FieldOrder(1)]
	public int End;
	}
