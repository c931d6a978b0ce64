/// <summary>
/// Carries one command: acw sender, header and body bytes, id, name, an Offset and Length pair,
/// LinkStatus kind, ResultCode status and priority.
/// </summary>
[Marker]
internal struct CommandPacket
	{
	[FieldOrder(0)]
	public acw Sender;
	[FieldOrder(1)]
	public byte[] Header;
	[FieldOrder(2)]
	public byte[] Body;
	[FieldOrder(3)]
	public int Id;
	[FieldOrder(4)]
	public string Name;
	[FieldOrder(5)]
	public int Offset;
	[FieldOrder(6)]
	public int Length;
	[FieldOrder(7)]
	public LinkStatus Kind;
	[FieldOrder(8)]
	public ResultCode Status;
	[FieldOrder(9)]
	public int Priority;
	}
