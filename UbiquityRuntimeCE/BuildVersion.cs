/// <summary>
/// Holds a three-part version as separate Major, Minor and Patch integers.
/// </summary>
[Marker]
internal struct BuildVersion
	{
	[FieldOrder(0)]
	public int Major;
	[FieldOrder(1)]
	public int Minor;
	[FieldOrder(2)]
	public int Patch;
	}
