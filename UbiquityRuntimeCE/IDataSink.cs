/*
 * Defines a disposable sink that takes bytes either whole or as a segment given by start index and
 * length, and lets handlers subscribe to or unsubscribe from DataReceivedEventArgs notifications.
 */
using System.Runtime.CompilerServices;
using System;

internal interface IDataSink : IDisposable
	{
	void Write(byte[] data);
	void WriteAll(byte[] data);
	void WriteSegment(byte[] dataToCopy, int firstIdx, int length);
	[MethodImpl(MethodImplOptions.Synchronized)]
	void AddDataReceived(EventHandler<DataReceivedEventArgs> newHandler);
	[MethodImpl(MethodImplOptions.Synchronized)]
	void RemoveDataReceived(EventHandler<DataReceivedEventArgs> delHandler);
	}
