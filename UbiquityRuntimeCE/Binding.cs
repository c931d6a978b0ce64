/// <summary>
/// Couples a FailureInfo target with an integer priority in two ordered fields.
/// </summary>
[Marker]
internal struct Binding
	{
	[FieldOrder(0)]
	public FailureInfo Target;
	[FieldOrder(1)]
	public int Priority;
	}
