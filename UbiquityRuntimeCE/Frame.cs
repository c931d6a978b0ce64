/// <summary>
/// Holds one frame: id, payload bytes, sequence and checksum, a ushort Major and Minor pair, and
/// ps, AddressSubnet and gh values.
/// </summary>
[Marker]
internal struct Frame
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public byte[] Payload;
	[FieldOrder(2)]
	public ps Priority;
	[FieldOrder(3)]
	public uint Sequence;
	[FieldOrder(4)]
	public uint Checksum;
	[FieldOrder(5)]
	public AddressSubnet Kind;
	[FieldOrder(6)]
	public gh State;
	[FieldOrder(7)]
	public ushort Major;
	[FieldOrder(8)]
	public ushort Minor;
	}
