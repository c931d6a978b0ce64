/// <summary>
/// Holds a named byte array with an Offset and Length into it, plus an aam owner.
/// </summary>
[Marker]
internal struct DataChunk
	{
	[FieldOrder(0)]
	public byte[] Bytes;
	[FieldOrder(1)]
	public string Name;
	[FieldOrder(2)]
	public int Offset;
	[FieldOrder(3)]
	public int Length;
	[FieldOrder(4)]
	public aam Owner;
	}
