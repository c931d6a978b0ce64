/// <summary>
/// Heads a secured block with unsigned flags, version and length, salt, Iv and digest bytes, and
/// algorithm, key id and signer strings.
/// </summary>
[Marker]
internal struct SecureHeader
	{
	[FieldOrder(0)]
	public uint Flags;
	[FieldOrder(1)]
	public uint Version;
	[FieldOrder(2)]
	public uint Length;
	[FieldOrder(3)]
	public byte[] Salt;
	[FieldOrder(4)]
	public byte[] Iv;
	[FieldOrder(5)]
	public byte[] Digest;
	[FieldOrder(6)]
	public string Algorithm;
	[FieldOrder(7)]
	public string KeyId;
	[FieldOrder(8)]
	public string Signer;
	}
