[Marker]
internal struct CloseAssistanceReply
	{
	[FieldOrder(0)]
	public CloseAssistanceResult Result;
	}
