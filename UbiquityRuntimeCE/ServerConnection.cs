using System;
using System.Net;
using System.Resources;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography;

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
