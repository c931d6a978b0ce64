/// <summary>
/// Holds first, middle and last names as three strings.
/// </summary>
[Marker]
internal struct NameSet
	{
	[FieldOrder(0)]
	public string First;
	[FieldOrder(1)]
	public string Middle;
	[FieldOrder(2)]
	public string Last;
	}
