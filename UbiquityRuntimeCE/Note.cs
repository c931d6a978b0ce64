/// <summary>
/// Wraps one text string; Text is null until set.
/// </summary>
[Marker]
internal struct Note
	{
	[FieldOrder(0)]
	public string Text;
	}
