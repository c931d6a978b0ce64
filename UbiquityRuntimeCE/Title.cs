/// <summary>
/// Wraps one title string; Text is null until set.
/// </summary>
[Marker]
internal struct Title
	{
	[FieldOrder(0)]
	public string Text;
	}
