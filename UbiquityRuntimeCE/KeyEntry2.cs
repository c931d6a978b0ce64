/// <summary>
/// Pairs a string key with an integer count.
/// </summary>
[Marker]
internal struct KeyEntry2
	{
	[FieldOrder(0)]
	public string Key;
	[FieldOrder(1)]
	public int Count;
	}
