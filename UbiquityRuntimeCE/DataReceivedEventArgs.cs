/// <summary>
/// Event data giving a byte array and the Offset and Count of the part of it to read.
/// </summary>
internal sealed class DataReceivedEventArgs : System.EventArgs
	{
	public byte[] Data;
	public int Offset;
	public int Count;
	}
