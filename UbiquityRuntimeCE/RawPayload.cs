/// <summary>
/// Wraps one byte array; it has the same shape as RawBytes but is a distinct type.
/// </summary>
[Marker]
internal struct RawPayload
	{
	[FieldOrder(0)]
	public byte[] Data;
	}
