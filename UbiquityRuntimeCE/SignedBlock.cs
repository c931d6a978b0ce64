/// <summary>
/// Holds versioned data bytes, signature bytes, an Offset and Length, and algorithm and key id
/// strings.
/// </summary>
[Marker]
internal struct SignedBlock
	{
	[FieldOrder(0)]
	public int Version;
	[FieldOrder(1)]
	public byte[] Data;
	[FieldOrder(2)]
	public byte[] Signature;
	[FieldOrder(3)]
	public int Offset;
	[FieldOrder(4)]
	public int Length;
	[FieldOrder(5)]
	public string Algorithm;
	[FieldOrder(6)]
	public string KeyId;
	}
