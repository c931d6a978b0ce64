/// <summary>
/// Wraps one byte array; copies of the struct share that array.
/// </summary>
[Marker]
internal struct RawBytes
	{
	[FieldOrder(0)]
	public byte[] Data;
	}
