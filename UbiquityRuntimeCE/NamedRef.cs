/// <summary>
/// Pairs a CommandKind target with a name.
/// </summary>
[Marker]
internal struct NamedRef
	{
	[FieldOrder(0)]
	public CommandKind Target;
	[FieldOrder(1)]
	public string Name;
	}
