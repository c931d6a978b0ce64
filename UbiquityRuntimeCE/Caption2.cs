/// <summary>
/// Has the same shape as Caption, a single string field, but is a distinct type.
/// </summary>
[Marker]
internal struct Caption2
	{
	[FieldOrder(0)]
	public string Text;
	}
