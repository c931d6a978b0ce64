using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal enum ConnectState : int { Idle = 0, Connecting = 1, Completed = 2, Failed = 3 }

internal sealed partial class HostResolver
{
    internal sealed class HostResolveException : Exception
    {
        public HostResolveException(string host) : base(host)
        {
        }
    }
}

// One DNS query (type A, over UDP port 53) of a host name at one server; Completed is raised when it ends.
internal sealed class LookupTask
{
    public delegate void LookupCallback(LookupTask task);

    public static int Port = 53;
    private readonly string server;
    private readonly string host;
    private LookupCallback completed;
    private IPHostEntry result;
    private volatile bool done;

    public LookupTask(string server, string host)
    {
        this.server = server;
        this.host = host;
    }

    public void AddCompleted(LookupCallback callback) { lock (this) completed += callback; }
    public void RemoveCompleted(LookupCallback callback) { lock (this) completed -= callback; }
    public bool IsDone() { return done; }
    public IPHostEntry GetResult() { return result; }

    public void Start()
    {
        Thread thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    private void Run()
    {
        try
        {
            ushort id = (ushort)new Random().Next(65536);
            List<byte> query = new List<byte>(new byte[] { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 });
            foreach (string label in host.Split('.'))
            {
                query.Add((byte)label.Length);
                query.AddRange(Encoding.ASCII.GetBytes(label));
            }
            query.AddRange(new byte[] { 0, 0, 1, 0, 1 });
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 5000;
                client.Send(query.ToArray(), query.Count, new IPEndPoint(IPAddress.Parse(server), Port));
                IPEndPoint from = null;
                byte[] answer = client.Receive(ref from);
                result = Parse(answer, id);
            }
        }
        catch (Exception exception)
        {
            Logger.LogInfo("DNS query failed: " + exception.Message);
        }
        done = true;
        LookupCallback callback = completed;
        if (callback != null)
        {
            callback(this);
        }
    }

    private static int SkipName(byte[] data, int position)
    {
        while (data[position] != 0)
        {
            if ((data[position] & 0xc0) == 0xc0)
            {
                return position + 2;
            }
            position += data[position] + 1;
        }
        return position + 1;
    }

    private IPHostEntry Parse(byte[] data, ushort id)
    {
        if (data.Length < 12 || (data[0] << 8 | data[1]) != id || (data[3] & 0x0f) != 0)
        {
            return null;
        }
        int questions = data[4] << 8 | data[5];
        int answers = data[6] << 8 | data[7];
        int position = 12;
        for (int i = 0; i < questions; i++)
        {
            position = SkipName(data, position) + 4;
        }
        List<IPAddress> addresses = new List<IPAddress>();
        for (int i = 0; i < answers; i++)
        {
            position = SkipName(data, position);
            int type = data[position] << 8 | data[position + 1];
            int length = data[position + 8] << 8 | data[position + 9];
            position += 10;
            if (type == 1 && length == 4)
            {
                addresses.Add(new IPAddress(new byte[] { data[position], data[position + 1], data[position + 2], data[position + 3] }));
            }
            position += length;
        }
        if (addresses.Count == 0)
        {
            return null;
        }
        IPHostEntry entry = new IPHostEntry();
        entry.HostName = host;
        entry.AddressList = addresses.ToArray();
        entry.Aliases = new string[0];
        return entry;
    }
}
