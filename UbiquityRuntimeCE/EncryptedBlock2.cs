/// <summary>
/// Pairs a byte array with a ConnectionFlags value stored in Key.
/// </summary>
[Marker]
internal struct EncryptedBlock2
	{
	[FieldOrder(0)]
	public byte[] Data;
	[FieldOrder(1)]
	public ConnectionFlags Key;
	}
