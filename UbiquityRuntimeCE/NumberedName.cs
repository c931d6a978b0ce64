/// <summary>
/// Pairs an integer number with a name.
/// </summary>
[Marker]
internal struct NumberedName
	{
	[FieldOrder(0)]
	public int Number;
	[FieldOrder(1)]
	public string Name;
	}
