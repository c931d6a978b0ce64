/*
 * Records one audited action with actor, target, level, outcome and message; CreatedAt and
 * ExpiresAt are plain DateTime values, and nothing here requires CreatedAt to come before
 * ExpiresAt.
 */
using System;
[Marker]
internal struct AuditRecord
	{
	[FieldOrder(0)]
	public int Id;
	[FieldOrder(1)]
	public string Actor;
	[FieldOrder(2)]
	public int Action;
	[FieldOrder(3)]
	public string Target;
	[FieldOrder(4)]
	public DateTime CreatedAt;
	[FieldOrder(5)]
	public DateTime ExpiresAt;
	[FieldOrder(6)]
	public int Level;
	[FieldOrder(7)]
	public bool IsSuccess;
	[FieldOrder(8)]
	public string Message;
	}
