/// <summary>
/// Pairs bytes with a gx tag; HostPair, which is unmarked, pairs a host with an alias.
/// </summary>
[Marker]
internal struct TaggedBlob
	{
	[FieldOrder(0)]
	public byte[] Data;
	[FieldOrder(1)]
	public gx Tag;
	}

internal struct HostPair
    {
    public string Host;
    public string Alias;
    }
