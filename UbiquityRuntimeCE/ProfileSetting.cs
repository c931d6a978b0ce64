/// <summary>
/// Holds one profile setting: id, key, value and category, with default and read-only switches.
/// </summary>
[Marker]
internal struct ProfileSetting
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Key;
	[FieldOrder(2)]
	public string Value;
	[FieldOrder(3)]
	public string Category;
	[FieldOrder(4)]
	public bool IsDefault;
	[FieldOrder(5)]
	public bool IsReadOnly;
	}
