/// <summary>
/// Pairs an integer code with its text.
/// </summary>
[Marker]
internal struct Label2
	{
	[FieldOrder(0)]
	public int Code;
	[FieldOrder(1)]
	public string Text;
	}
