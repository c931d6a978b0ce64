/// <summary>
/// Gives a frame's width, height, depth, channel count and sequence, followed by its payload bytes.
/// </summary>
[Marker]
internal struct FrameHeader
	{
	[FieldOrder(0)]
	public int Width;
	[FieldOrder(1)]
	public int Height;
	[FieldOrder(2)]
	public int Depth;
	[FieldOrder(3)]
	public int Channels;
	[FieldOrder(4)]
	public int Sequence;
	[FieldOrder(5)]
	public byte[] Payload;
	}
