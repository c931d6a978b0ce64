/// <summary>
/// Links an lv source, a count and a ClientDataSet target.
/// </summary>
[Marker]
internal struct TransferRecord
	{
	[FieldOrder(0)]
	public lv Source;
	[FieldOrder(1)]
	public int Count;
	[FieldOrder(2)]
	public ClientDataSet Target;
	}
