/// <summary>
/// Holds bytes, a tag and a Count that is stored apart from Bytes.Length.
/// </summary>
[Marker]
internal struct ReadBuffer
	{
	[FieldOrder(0)]
	public byte[] Bytes;
	[FieldOrder(1)]
	public string Tag;
	[FieldOrder(2)]
	public int Count;
	}
