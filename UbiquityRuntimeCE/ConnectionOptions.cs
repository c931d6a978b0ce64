/// <summary>
/// Gathers host, port and timeout with TLS, keep-alive and compression switches plus a RuleAction
/// proxy; every switch defaults to false.
/// </summary>
[Marker]
internal struct ConnectionOptions
	{
	[FieldOrder(0)]
	public int Timeout;
	[FieldOrder(1)]
	public string Host;
	[FieldOrder(2)]
	public int Port;
	[FieldOrder(3)]
	public bool UseTls;
	[FieldOrder(4)]
	public bool KeepAlive;
	[FieldOrder(5)]
	public bool Compress;
	[FieldOrder(6)]
	public RuleAction Proxy;
	}
