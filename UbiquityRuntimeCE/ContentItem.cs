/// <summary>
/// Holds an afu source, a byte array and a Length that nothing here ties to Data.Length.
/// </summary>
[Marker]
internal struct ContentItem
	{
	[FieldOrder(0)]
	public afu Source;
	[FieldOrder(1)]
	public byte[] Data;
	[FieldOrder(2)]
	public int Length;
	}
