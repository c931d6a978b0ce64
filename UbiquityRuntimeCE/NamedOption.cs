/// <summary>
/// Pairs an integer id with a string value.
/// </summary>
[Marker]
internal struct NamedOption
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Value;
	}
