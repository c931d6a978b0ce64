/// <summary>
/// Holds enabled and visible switches, both false by default.
/// </summary>
[Marker]
internal struct ToggleFlags
	{
	[FieldOrder(0)]
	public bool IsEnabled;
	[FieldOrder(1)]
	public bool IsVisible;
	}
