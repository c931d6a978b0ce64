/*
 * Records a session by id, user id, token, host and port, with StartedAt and EndedAt DateTime
 * values.
 */
using System;
[Marker]
internal struct SessionRecord2
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public int UserId;
	[FieldOrder(2)]
	public string Token;
	[FieldOrder(3)]
	public int Port;
	[FieldOrder(4)]
	public string Host;
	[FieldOrder(5)]
	public DateTime StartedAt;
	[FieldOrder(6)]
	public DateTime EndedAt;
	}
