/*
 * Describes one connection filter rule as a value type: source and destination scopes, address
 * ranges held as unsigned 32-bit bounds with subnets and raw address bytes, port ranges, and an
 * Allow or Deny action. A rule is either copied field by field from an AccountProfile or made by
 * CreateFilter as a match-everything rule. CreateFilter builds its rule from the static bounds,
 * which the static constructor sets before either path runs.
 */
using System;

internal struct ConnectionFilter
{
	public static readonly uint MinAddress;

	public static readonly uint MaxAddress;

	public static readonly ushort MinPort;

	public static readonly ushort MaxPort;

	public static readonly byte[] NoBytes;

	public PacketParser.AddressScope SourceScope;

	public PacketParser.IpProtocol DestinationScope;

	public byte[] SourceAddressBytes;

	public byte[] DestinationAddressBytes;

	public uint SourceAddressStart;

	public uint SourceAddressEnd;

	public AddressSubnet SourceSubnet;

	public uint DestinationAddressStart;

	public uint DestinationAddressEnd;

	public AddressSubnet DestinationSubnet;

	public ushort SourcePortStart;

	public ushort SourcePortEnd;

	public ushort DestinationPortStart;

	public ushort DestinationPortEnd;

	public FilterAction Action;

	/// <summary>
	/// Copies each profile field into one rule field. Numerator through Exponent fill the
	/// destination side, and Minimum through Modulus fill the source side.
	/// </summary>
	public ConnectionFilter(AccountProfile profile)
	{
		this.DestinationAddressStart = profile.Numerator;
		this.DestinationAddressEnd = profile.Denominator;
		this.DestinationSubnet = profile.Limit;
		this.DestinationPortStart = profile.Depth;
		this.DestinationPortEnd = profile.Stride;
		this.DestinationAddressBytes = profile.Exponent;
		this.SourceAddressStart = profile.Minimum;
		this.SourceAddressEnd = profile.Maximum;
		this.SourceSubnet = profile.Range;
		this.SourcePortStart = profile.Width;
		this.SourcePortEnd = profile.Height;
		this.SourceAddressBytes = profile.Modulus;
		// Both scopes are plain numeric casts, so the profile's values must use the same numbering
		// as PacketParser's enums.
		this.SourceScope = (PacketParser.AddressScope)profile.Profile.Role;
		this.DestinationScope = (PacketParser.IpProtocol)profile.Account;
		// Any Owner value other than RuleAction.Allow gives Deny.
		if (profile.Owner == RuleAction.Allow)
		{
			this.Action = FilterAction.Allow;
		}
		else
		{
			this.Action = FilterAction.Deny;
		}
	}

	public static ConnectionFilter CreateFilter(FilterAction action)
	{
		// Every range takes the widest bounds, addresses 0 to 4294967295 and ports 0 to 65535.
		// Both scopes are Any, both address byte arrays are null, and both subnets keep their
		// default value.
		return new ConnectionFilter
		{
			SourceScope = PacketParser.AddressScope.Any,
			DestinationScope = PacketParser.IpProtocol.Any,
			SourceAddressBytes = ConnectionFilter.NoBytes,
			SourceAddressStart = ConnectionFilter.MinAddress,
			SourceAddressEnd = ConnectionFilter.MaxAddress,
			SourcePortStart = ConnectionFilter.MinPort,
			SourcePortEnd = ConnectionFilter.MaxPort,
			DestinationAddressBytes = ConnectionFilter.NoBytes,
			DestinationAddressStart = ConnectionFilter.MinAddress,
			DestinationAddressEnd = ConnectionFilter.MaxAddress,
			DestinationPortStart = ConnectionFilter.MinPort,
			DestinationPortEnd = ConnectionFilter.MaxPort,
			Action = action
		};
	}

	/// <summary>
	/// NoBytes is null, so rules made by CreateFilter carry null address byte arrays rather than
	/// empty ones.
	/// </summary>
	static ConnectionFilter()
	{
		ConnectionFilter.MinAddress = 0u;
		ConnectionFilter.MaxAddress = 4294967295u;
		ConnectionFilter.MinPort = 0;
		ConnectionFilter.MaxPort = 65535;
		ConnectionFilter.NoBytes = null;
	}
}
