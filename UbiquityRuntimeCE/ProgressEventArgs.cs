/*
 * Event data carrying a single RecordEnvelope named Progress.
 */
using System;
internal sealed class ProgressEventArgs : EventArgs
	{
	public RecordEnvelope Progress;
	}
