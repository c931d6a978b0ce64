/// <summary>
/// Wraps one image byte array; copies of the struct share that array.
/// </summary>
[Marker]
internal struct Thumbnail
	{
	[FieldOrder(0)]
	public byte[] ImageBytes;
	}
