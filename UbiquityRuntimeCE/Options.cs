/// <summary>
/// Holds eighteen display options ordered 0 to 17: int size, icon bytes, colour and stride as uint,
/// depth and priority as ushort, ps, AddressSubnet and gh values, and eight independent bool
/// switches that all default to false. SettingsEnvelope embeds a copy of it.
/// </summary>
[Marker]
internal struct Options
	{
	[FieldOrder(0)]
	public int Width;
	[FieldOrder(1)]
	public int Height;
	[FieldOrder(2)]
	public bool IsVisible;
	[FieldOrder(3)]
	public byte[] Icon;
	[FieldOrder(4)]
	public bool IsLocked;
	[FieldOrder(5)]
	public ps Anchor;
	[FieldOrder(6)]
	public bool IsDefault;
	[FieldOrder(7)]
	public uint Color;
	[FieldOrder(8)]
	public bool IsEnabled;
	[FieldOrder(9)]
	public uint Stride;
	[FieldOrder(10)]
	public bool IsSelected;
	[FieldOrder(11)]
	public AddressSubnet Mode;
	[FieldOrder(12)]
	public bool IsOpen;
	[FieldOrder(13)]
	public gh State;
	[FieldOrder(14)]
	public bool IsReadOnly;
	[FieldOrder(15)]
	public ushort Depth;
	[FieldOrder(16)]
	public bool IsHidden;
	[FieldOrder(17)]
	public ushort Priority;
	}
