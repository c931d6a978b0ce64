using System;
using System.Net;
using System.Resources;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography;

internal static class ZlibWrapper
{
	public static byte[] Compress(byte[] data)
	{
		byte[] result = null;
		nint source = IntPtr.Zero;
		nint dest = IntPtr.Zero;
		try
		{
			source = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
			System.Runtime.InteropServices.Marshal.Copy(data, 0, source, data.Length);
			uint destLength = ZlibWrapper.ZlibNative.GetCompressBound((uint)data.Length);
			dest = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)destLength);
			int status = ZlibWrapper.ZlibNative.CompressBuffer(dest, ref destLength, source, (uint)data.Length, -1);
			if (status < 0)
			{
				throw new Exception(StringResources.GetResourceString(-1190931565));
			}
			byte[] buffer = new byte[(int)destLength];
			System.Runtime.InteropServices.Marshal.Copy(dest, buffer, 0, (int)destLength);
			result = buffer;
		}
		catch
		{
		}
		finally
		{
			if (source != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(source);
			}
			if (dest != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(dest);
			}
		}
		return result;
	}
	public static byte[] Decompress(byte[] data, int uncompressedLength)
	{
		byte[] result = null;
		nint source = IntPtr.Zero;
		nint dest = IntPtr.Zero;
		try
		{
			source = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
			System.Runtime.InteropServices.Marshal.Copy(data, 0, source, data.Length);
			uint destLength = (uint)uncompressedLength;
			dest = System.Runtime.InteropServices.Marshal.AllocHGlobal(uncompressedLength);
			int status = ZlibWrapper.ZlibNative.UncompressBuffer(dest, ref destLength, source, (uint)data.Length);
			if (status < 0)
			{
				throw new Exception(StringResources.GetResourceString(-1190932411));
			}
			byte[] buffer = new byte[(int)destLength];
			System.Runtime.InteropServices.Marshal.Copy(dest, buffer, 0, (int)destLength);
			result = buffer;
		}
		catch
		{
		}
		finally
		{
			if (source != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(source);
			}
			if (dest != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(dest);
			}
		}
		return result;
	}
	internal static class ZlibNative
	{
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compress2")]
		private static extern int NativeCompress2(nint p0, ref uint p1, nint p2, uint p3, int p4);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compress2")]
		private static extern int NativeCompress2Long(nint p0, ref ulong p1, nint p2, ulong p3, int p4);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compressBound")]
		private static extern uint NativeCompressBound(uint p0);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compressBound")]
		private static extern ulong NativeCompressBoundLong(ulong p0);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_uncompress")]
		private static extern int NativeUncompress(nint p0, ref uint p1, nint p2, uint p3);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_uncompress")]
		private static extern int NativeUncompressLong(nint p0, ref ulong p1, nint p2, ulong p3);
		public static int CompressBuffer(nint dest, ref uint destLength, nint source, uint sourceLength, int level)
		{
			return NativeCompress2(dest, ref destLength, source, sourceLength, level);
		}
		public static uint GetCompressBound(uint sourceLength)
		{
			return NativeCompressBound(sourceLength);
		}
		public static int UncompressBuffer(nint dest, ref uint destLength, nint source, uint sourceLength)
		{
			return NativeUncompress(dest, ref destLength, source, sourceLength);
		}
	}
}
internal sealed partial class HostResolver
{
	private List<string> servers;
	private object syncRoot;
	private System.Threading.AutoResetEvent completed;
	public HostResolver(List<string> servers)
	{
		this.servers = servers;
		this.completed = new System.Threading.AutoResetEvent(false);
		this.syncRoot = new object();
	}
	public IPHostEntry ResolveHost(string host)
	{
		lock (this.syncRoot)
		{
			List<LookupTask> tasks = new List<LookupTask>();
			try
			{
				foreach (string server in this.servers)
				{
					LookupTask task = new LookupTask(server, host);
					task.AddCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
					tasks.Add(task);
					task.Start();
				}
				while (!AllDone(tasks))
				{
					((System.Threading.WaitHandle)this.completed).WaitOne();
					IPHostEntry entry = FirstResult(tasks);
					if ((object)entry != null)
					{
						return entry;
					}
				}
				return FirstResult(tasks) ?? throw new HostResolver.HostResolveException(host);
			}
			finally
			{
				this.DetachAll(tasks);
			}
		}
	}
	private static IPHostEntry FirstResult(List<LookupTask> tasks)
	{
		foreach (LookupTask task in tasks)
		{
			if ((object)task.GetResult() != null)
			{
				return task.GetResult();
			}
		}
		return null;
	}
	private static bool AllDone(List<LookupTask> tasks)
	{
		bool done = true;
		foreach (LookupTask task in tasks)
		{
			if (!task.IsDone())
			{
				done = false;
				break;
			}
		}
		return done;
	}
	private void DetachAll(List<LookupTask> tasks)
	{
		foreach (LookupTask task in tasks)
		{
			task.RemoveCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
		}
	}
	private void OnLookupCompleted(LookupTask task)
	{
		task.RemoveCompleted(new LookupTask.LookupCallback(this.OnLookupCompleted));
		((System.Threading.EventWaitHandle)this.completed).Set();
	}
}
internal sealed class PlatformVersion
{
	private PlatformID platform;
	private int major;
	private int minor;
	private int build;
	private int productType;
	private int suiteMask;
	public PlatformVersion(PlatformID platform, int major, int minor, int build, int suiteMask)
	{
		this.platform = platform;
		this.major = major;
		this.minor = minor;
		this.build = build;
		this.suiteMask = suiteMask;
	}
	public PlatformVersion(PlatformID platform, int major, int minor, int build, int suiteMask, int productType)
	{
		this.platform = platform;
		this.major = major;
		this.minor = minor;
		this.build = build;
		this.productType = productType;
		this.suiteMask = suiteMask;
	}
	public override string ToString()
	{
		switch (this.platform)
		{
		default: break;
		case System.PlatformID.WinCE: return GetCeName();
		case System.PlatformID.Win32NT: return GetNtName();
		}
		return String.Empty;
	}
	private string GetCeName()
	{
		if (this.major == 6 && this.minor == 0)
		{
			return StringResources.GetResourceString(-1190931842);
		}
		if (this.major == 7)
		{
			return StringResources.GetResourceString(-1190931876) + this.minor;
		}
		object[] parts = new object[4];
		parts[0] = StringResources.GetResourceString(-1190931906);
		parts[1] = this.major;
		parts[2] = StringResources.GetResourceString(-1190931858);
		parts[3] = this.minor;
		return String.Concat(parts);
	}
	private string GetNtName()
	{
		if (this.major == 5)
		{
			if (this.IsPersonal())
			{
				return StringResources.GetResourceString(-1190931960);
			}
			if (this.IsServer() && this.minor == 2)
			{
				return StringResources.GetResourceString(-1190931736);
			}
			if (this.minor == 0)
			{
				return StringResources.GetResourceString(-1190931726);
			}
			if (this.minor == 1)
			{
				return StringResources.GetResourceString(-1190931745);
			}
			if (this.minor == 2)
			{
				return StringResources.GetResourceString(-1190931794);
			}
		}
		if (this.major == 6)
		{
			if (this.minor == 0)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931826);
				}
				return StringResources.GetResourceString(-1190931824);
			}
			if (this.minor == 1)
			{
				if (this.IsPersonal())
				{
					return StringResources.GetResourceString(-1190931588);
				}
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931618);
				}
				return StringResources.GetResourceString(-1190931651);
			}
			if (this.minor == 2)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931699);
				}
				return StringResources.GetResourceString(-1190931689);
			}
			if (this.minor == 3)
			{
				if (this.IsServer())
				{
					return StringResources.GetResourceString(-1190931481);
				}
				return StringResources.GetResourceString(-1190931510);
			}
		}
		if (this.major == 10 && this.minor == 0)
		{
			if (this.IsServer())
			{
				if (this.build < 17677)
				{
					return StringResources.GetResourceString(-1190931500);
				}
				return StringResources.GetResourceString(-1190931522);
			}
			return StringResources.GetResourceString(-1190931584);
		}
		return String.Empty;
	}
	private bool IsServer()
	{
		if (this.productType != 0 && this.productType != 1)
		{
			return true;
		}
		return (this.suiteMask & Int32.MinValue) != 0;
	}
	private bool IsPersonal()
	{
		return (this.suiteMask & 64) != 0;
	}
}
internal sealed partial class ServerConnection : IDisposable
{
	private string[] serverAddresses;
	private byte[] headerBuffer = new byte[44];
	private int serverIndex;
	private int bytesReceived;
	private int expectedLength;
	private SocketConnection connection;
	public bool useUdp;
	private bool encrypted;
	private int startTime;
	private int attemptStartTime;
	private string currentServer;
	private byte[] key;
	private byte[] iv;
	private ConnectState state;
	private ConnectResultHandler resultCallback;
	private bool probeOnly;
	private byte[] payload;
	private int attempt;
	private bool requestAddress;
	private string reportedAddress;
	private bool disposed;
	public ServerConnection(string[] servers, bool useUdp, byte[] key, byte[] iv, bool encrypted, byte[] payload, bool requestAddress)
	{
		this.state = ConnectState.Idle;
		this.key = key;
		this.iv = iv;
		this.encrypted = encrypted;
		this.useUdp = useUdp;
		this.serverAddresses = servers;
		this.serverIndex = 0;
		this.payload = payload;
		this.requestAddress = requestAddress;
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	public void AddResultCallback(ConnectResultHandler handler)
	{
		this.resultCallback += handler;
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	public void RemoveResultCallback(ConnectResultHandler handler)
	{
		this.resultCallback -= handler;
	}
	public void Connect()
	{
		this.startTime = NetUtil.GetTickCount();
		System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Run));
		thread.IsBackground = true;
		thread.Start();
	}
	public void ConnectProbe()
	{
		this.startTime = NetUtil.GetTickCount();
		this.probeOnly = true;
		System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Run));
		thread.IsBackground = true;
		thread.Start();
	}
	private int GetAttemptTimeout(int attemptNumber)
	{
		if (attemptNumber == 0)
		{
			return 6000;
		}
		if (attemptNumber == 1)
		{
			return 12000;
		}
		return 24000;
	}
	private void Run()
	{
		this.state = ConnectState.Connecting;
		this.ConnectCurrent();
		while (this.state == ConnectState.Connecting || this.state == ConnectState.Failed)
		{
			if (NetUtil.GetTickCount() - this.startTime > 50000)
			{
				Logger.LogInfo(StringResources.GetResourceString(-1190932902));
				this.state = ConnectState.Completed;
				this.resultCallback(false, null, null, false, null);
				return;
			}
			if (this.state == ConnectState.Failed || NetUtil.GetTickCount() - this.attemptStartTime > this.GetAttemptTimeout(this.attempt))
			{
				if (this.state == ConnectState.Failed)
				{
					this.state = ConnectState.Connecting;
				}
				lock (this)
				{
					if (this.connection != null)
					{
						this.connection.Dispose();
						this.connection = null;
					}
				}
				this.attempt++;
				if (this.attempt == 3)
				{
					if (this.serverIndex < this.serverAddresses.Length - 1)
					{
						Logger.LogWarning(StringResources.GetResourceString(-1190932936) + this.currentServer + StringResources.GetResourceString(-1190932985));
						this.serverIndex++;
						this.attempt = 0;
						this.ConnectCurrent();
					}
					else
					{
						Logger.LogError(StringResources.GetResourceString(-1190932902));
						this.state = ConnectState.Completed;
						this.resultCallback(false, null, null, false, null);
						return;
					}
				}
				else
				{
					Logger.LogInfo(StringResources.GetResourceString(-1190932936) + this.currentServer + StringResources.GetResourceString(-1190932752) + (this.attempt + 1) + StringResources.GetResourceString(-1190932821));
					this.ConnectCurrent();
				}
			}
			System.Threading.Thread.Sleep(50);
		}
	}
	private void ConnectCurrent()
	{
		this.ConnectTo(this.serverAddresses[this.serverIndex]);
	}
	private void ConnectTo(string server)
	{
		this.currentServer = server; this.attemptStartTime = NetUtil.GetTickCount(); this.bytesReceived = 0;
		try
		{
			if (this.useUdp)
			{
				this.connection = new SocketConnection(StringResources.GetResourceString(-1190932829) + this.currentServer + StringResources.GetResourceString(-1190929111) + ServerProbe.GetFoundPort(), TransportKind.UDP, SocketOptions.NoDelay | SocketOptions.VerboseLogs);
				Logger.LogInfo(StringResources.GetResourceString(-1190932856) + server + StringResources.GetResourceString(-1190929111) + ServerProbe.GetFoundPort());
				this.connection.AddDataReceived(new ServerMessageHandler(this.OnDataReceived));
				this.connection.ConnectToHost(this.currentServer, ServerProbe.GetFoundPort());
				this.SendRequest();
			}
			else
			{
				TransportKind transport = TransportKind.SSL;
				SocketOptions options = SocketOptions.NoDelay | SocketOptions.VerboseLogs;
				if (ConnectionManager.CurrentSlot == ConnectionManager.ConnectionMode.Ssl)
				{
					transport = TransportKind.SSL;
				}
				else
				{
					transport = TransportKind.TCP;
				}
				this.connection = new SocketConnection(StringResources.GetResourceString(-1190932634) + this.currentServer + StringResources.GetResourceString(-1190929111) + ConnectionManager.ActivePort, transport, options);
				this.connection.AddConnected(new EventHandler(this.OnConnected));
				this.connection.AddDataReceived(new ServerMessageHandler(this.OnDataReceived));
				Logger.LogInfo(StringResources.GetResourceString(-1190932657) + server + StringResources.GetResourceString(-1190929111) + ConnectionManager.ActivePort);
				this.connection.ConnectViaProxy(this.currentServer, ConnectionManager.ActivePort, SocketConnection.DefaultProxyType);
			}
		}
		catch
		{
			this.state = ConnectState.Failed;
		}
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	private void OnDataReceived(object sender, DataReceivedArgs e)
	{
		if (sender != this.connection)
		{
			return;
		}
		if (e.Length > this.expectedLength - this.bytesReceived)
		{
			Logger.LogError(StringResources.GetResourceString(-1190932699));
			this.state = ConnectState.Failed;
			return;
		}
		System.Buffer.BlockCopy(e.Payload, e.Sequence, this.headerBuffer, this.bytesReceived, e.Length);
		this.bytesReceived += e.Length;
		if (this.bytesReceived == this.expectedLength)
		{
			this.connection.RemoveDataReceived(new ServerMessageHandler(this.OnDataReceived));
			PacketHeaderCodec.PacketHeader header = PacketHeaderCodec.Parse(this.headerBuffer);
			if (this.state == ConnectState.Connecting)
			{
				if (this.probeOnly && header.Id == 100 && this.encrypted && header.Kind == PacketHeaderCodec.PacketKind.ProbeReply)
				{
					Logger.LogInfo(StringResources.GetResourceString(-1190932503));
					this.state = ConnectState.Completed;
					this.resultCallback(true, this.serverAddresses[this.serverIndex], null, this.useUdp, null);
					return;
				}
				if (header.Id == 100 && this.encrypted && (header.Kind == PacketHeaderCodec.PacketKind.SecureHelloReply || header.Kind == PacketHeaderCodec.PacketKind.SecureHelloReplyWithAddress) || !this.encrypted && header.Kind == PacketHeaderCodec.PacketKind.PlainHelloReply)
				{
					Logger.LogInfo(StringResources.GetResourceString(-1190932503));
					if (header.Kind == PacketHeaderCodec.PacketKind.SecureHelloReplyWithAddress)
					{
						byte[] address = new byte[4];
						System.Buffer.BlockCopy(this.headerBuffer, 40, address, 0, 4);
						this.reportedAddress = address[0] + StringResources.GetResourceString(-1190931858) + address[1] + StringResources.GetResourceString(-1190931858) + address[2] + StringResources.GetResourceString(-1190931858) + address[3];
					}
					this.state = ConnectState.Completed;
					this.resultCallback(true, this.serverAddresses[this.serverIndex], this.connection, this.useUdp, this.reportedAddress);
					this.connection = null;
					return;
				}
				Logger.LogError(StringResources.GetResourceString(-1190932516));
				this.state = ConnectState.Failed;
				return;
			}
		}
		else
		{
			this.connection.BeginReceive();
		}
	}
	private void OnConnected(object sender, EventArgs e)
	{
		this.connection.RemoveConnected(new EventHandler(this.OnConnected));
		this.SendRequest();
	}
	private void SendRequest()
	{
		try
		{
			Logger.LogInfo(StringResources.GetResourceString(-1190932604));
			if (this.probeOnly)
			{
				PacketHeaderCodec.PacketHeader probe = new PacketHeaderCodec.PacketHeader();
				probe.Id = 100;
				probe.Key = this.key;
				probe.Iv = this.iv;
				probe.Kind = PacketHeaderCodec.PacketKind.ProbeRequest;
				byte[] probeBytes = PacketHeaderCodec.Serialize(probe);
				this.expectedLength = 40;
				this.connection.Send(probeBytes);
			}
			else
			{
				PacketHeaderCodec.PacketHeader header = new PacketHeaderCodec.PacketHeader();
				header.Id = 100;
				header.Key = this.key;
				header.Iv = this.iv;
				if (this.encrypted)
				{
					if (this.requestAddress)
					{
						header.Kind = PacketHeaderCodec.PacketKind.SecureHelloWithAddress;
						this.expectedLength = 44;
					}
					else
					{
						header.Kind = PacketHeaderCodec.PacketKind.SecureHello;
						this.expectedLength = 40;
					}
				}
				else
				{
					header.Kind = PacketHeaderCodec.PacketKind.PlainHello;
					this.expectedLength = 40;
				}
				byte[] headerBytes = PacketHeaderCodec.Serialize(header);
				byte[] packet = new byte[headerBytes.Length + this.payload.Length];
				System.Buffer.BlockCopy(headerBytes, 0, packet, 0, headerBytes.Length);
				System.Buffer.BlockCopy(this.payload, 0, packet, headerBytes.Length, this.payload.Length);
				this.connection.Send(packet);
			}
			this.connection.BeginReceive();
		}
		catch (Exception)
		{
			this.state = ConnectState.Failed;
		}
	}
	public void Shutdown(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				this.state = ConnectState.Idle;
				if (this.connection != null)
				{
					this.connection.RemoveConnected(new EventHandler(this.OnConnected));
					this.connection.RemoveDataReceived(new ServerMessageHandler(this.OnDataReceived));
					this.connection.Dispose();
					this.connection = null;
				}
			}
		}
		this.disposed = true;
	}
	public void Dispose()
	{
		this.Shutdown(true);
		GC.SuppressFinalize(this);
	}
}
