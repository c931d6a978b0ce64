/// <summary>
/// Holds one session's state: a LoginResult owner, numeric settings from id to mode, request
/// strings from host to origin, payload bytes, a protocol number and a token.
/// </summary>
[Marker]
internal struct SessionState4
	{
	[FieldOrder(0)]
	public LoginResult Owner;
	[FieldOrder(1)]
	public int Id;
	[FieldOrder(2)]
	public int Port;
	[FieldOrder(3)]
	public int Timeout;
	[FieldOrder(4)]
	public int Retries;
	[FieldOrder(5)]
	public int Mode;
	[FieldOrder(6)]
	public string Host;
	[FieldOrder(7)]
	public string Path;
	[FieldOrder(8)]
	public string Query;
	[FieldOrder(9)]
	public string UserAgent;
	[FieldOrder(10)]
	public string Referrer;
	[FieldOrder(11)]
	public string Cookie;
	[FieldOrder(12)]
	public string Origin;
	[FieldOrder(13)]
	public byte[] Payload;
	/// <summary>
	/// This int field shares its name with the ProtocolVersion struct; inside this struct, the name
	/// refers to the field.
	/// </summary>
	[FieldOrder(14)]
	public int ProtocolVersion;
	[FieldOrder(15)]
	public string Token;
	}
