/// <summary>
/// Heads a protocol message with version, flags and payload bytes, sequence and checksum, an
/// AddressSubnet kind, ushort Major and Minor, and ps and gh values; these are Frame's field types
/// in a different order.
/// </summary>
[Marker]
internal struct ProtocolHeader
	{
	[FieldOrder(0)]
	public int Version;
	[FieldOrder(1)]
	public int Flags;
	[FieldOrder(2)]
	public byte[] Payload;
	[FieldOrder(3)]
	public uint Sequence;
	[FieldOrder(4)]
	public uint Checksum;
	[FieldOrder(5)]
	public AddressSubnet Kind;
	[FieldOrder(6)]
	public ushort Major;
	[FieldOrder(7)]
	public ushort Minor;
	[FieldOrder(8)]
	public ps Priority;
	[FieldOrder(9)]
	public gh State;
	}
