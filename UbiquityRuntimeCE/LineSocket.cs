/*
 * Reads and writes ASCII text lines over a connected Socket, ending each line with a terminator
 * taken from the string resources. ReadLine first returns any complete line already buffered in
 * pending. Otherwise it starts one asynchronous receive at a time, whose callback appends the data
 * and signals the received event. A zero-byte read or a receive error marks the socket as failed,
 * and ReadLine then throws.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal sealed class LineSocket
{
	private Socket socket;

	private bool receivePending;

	private byte[] buffer = new byte[10000];

	private readonly ManualResetEvent received = new ManualResetEvent(false);

	private bool failed;

	private string pending = string.Empty;

	public LineSocket(Socket socket)
	{
		this.socket = socket;
	}

	/// <summary>
	/// The arguments go through string.Format, so any braces in format must follow its rules.
	/// </summary>
	public void SendFormat(string format, object[] args)
	{
		string text = string.Format(format, args);
		byte[] data = Encoding.ASCII.GetBytes(text + StringResources.GetResourceString(-1190930911));
		this.socket.Send(data);
	}

	public void SendTerminator()
	{
		this.SendFormat(string.Empty, new object[0]);
	}

	/// <summary>
	/// Reads and discards every byte currently available, one byte at a time. It then clears any
	/// buffered partial text so the next ReadLine starts fresh.
	/// </summary>
	public void DrainInput()
	{
		byte[] single = new byte[1];
		while (this.socket.Available != 0)
		{
			this.socket.Receive(single);
		}
		this.pending = string.Empty;
	}

	private void OnReceive(IAsyncResult result)
	{
		int count = 0;
		// A completion that arrives while no receive is outstanding is ignored.
		if (!this.receivePending)
		{
			return;
		}
		try
		{
			count = this.socket.EndReceive(result);
			this.receivePending = false;
			if (count == 0)
			{
				this.failed = true;
				return;
			}
			this.pending += Encoding.ASCII.GetString(this.buffer, 0, count);
		}
		catch
		{
			this.failed = true;
		}
		finally
		{
			this.received.Set();
		}
	}

	private string TakeLine()
	{
		int index = this.pending.IndexOf(StringResources.GetResourceString(-1190930911));
		if (index == -1)
		{
			return null;
		}
		string line = this.pending.Substring(0, index);
		// Skips two characters past the match, so this assumes the terminator is two characters
		// long.
		this.pending = this.pending.Substring(index + 2);
		return line;
	}

	public string ReadLine()
	{
		// Returns null if no complete line arrives within 10000 ms in total, or as soon as one
		// 2500 ms wait passes with no signal. For example, with a silent peer the first wait times
		// out and ReadLine returns null after about 2.5 s.
		int start = Environment.TickCount;
		bool signaled;
		do
		{
			string line = this.TakeLine();
			if (line != null)
			{
				return line;
			}
			if (!this.socket.Connected)
			{
				throw new SocketException();
			}
			if (Environment.TickCount - start > 10000)
			{
				return null;
			}
			// Only one BeginReceive is outstanding at a time; OnReceive clears the flag when that
			// receive completes.
			if (!this.receivePending)
			{
				this.receivePending = true;
				this.socket.BeginReceive(this.buffer, 0, this.buffer.Length, SocketFlags.None, new AsyncCallback(this.OnReceive), null);
			}
			signaled = this.received.WaitOne(2500, false);
			if (this.failed)
			{
				throw new SocketException();
			}
			this.received.Reset();
		}
		while (signaled);
		return null;
	}
}
