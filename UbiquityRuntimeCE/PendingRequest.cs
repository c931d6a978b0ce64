/// <summary>
/// Tracks a request by id, an agu sender, a ClientState target, a path and a method.
/// </summary>
[Marker]
internal struct PendingRequest
	{
	[FieldOrder(0)]
	public int RequestId;
	[FieldOrder(1)]
	public agu Sender;
	[FieldOrder(2)]
	public ClientState Target;
	[FieldOrder(3)]
	public string Path;
	[FieldOrder(4)]
	public string Method;
	}
