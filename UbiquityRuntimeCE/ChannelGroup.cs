/*
 * Names a group and keeps its channels in an untyped ArrayList, so any object can be added.
 */
using System.Collections;
[Marker]
internal struct ChannelGroup
	{
	[FieldOrder(0)]
	public string Name;
	[FieldOrder(1)]
	public ArrayList Channels;
	}
