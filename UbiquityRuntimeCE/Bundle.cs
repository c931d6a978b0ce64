/*
 * Groups an ExportStatus context with a MetaRecord list and a TimedMessage list, both null until
 * assigned.
 */
using System.Collections.Generic;
[Marker]
internal struct Bundle
	{
	[FieldOrder(0)]
	public ExportStatus Context;
	[FieldOrder(1)]
	public List<MetaRecord> Records;
	[FieldOrder(2)]
	public List<TimedMessage> Entries;
	}
