[Marker]
internal struct ConnectionStatus
	{
	[FieldOrder(0)]
	public bool IsConnected;
	[FieldOrder(1)]
	public bool IsAuthenticated;
	[FieldOrder(2)]
	public uint StatusCode;
	[FieldOrder(3)]
	public int RetryCount;
	[FieldOrder(4)]
	public int Errors;

	// the session's rights (ConnectionFlags) that the status code carries
	public uint Flags { get { return StatusCode; } set { StatusCode = value; } }
	}
