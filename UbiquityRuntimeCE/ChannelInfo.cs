/// <summary>
/// Pairs a numeric channel id with the channel's name.
/// </summary>
[Marker]
internal struct ChannelInfo
	{
	[FieldOrder(0)]
	public int ChannelId;
	[FieldOrder(1)]
	public string ChannelName;
	}
