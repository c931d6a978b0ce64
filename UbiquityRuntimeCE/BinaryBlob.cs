/// <summary>
/// Pairs a byte array with a text label; copies of the struct share the same array.
/// </summary>
[Marker]
internal struct BinaryBlob
	{
	[FieldOrder(0)]
	public byte[] Data;
	[FieldOrder(1)]
	public string Label;
	}
