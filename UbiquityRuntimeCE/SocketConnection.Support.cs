using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

[Flags]
internal enum SocketOptions : int
{
    None = 0,
    NoDelay = 1,
    ContinuousReceive = 2,
    VerboseLogs = 4,
    SSLSessionCaching = 8,
    SSLFakeBytes = 16,
    DiscardPackectsOnThresholdReached = 32,
}

// 0 is "not set", taken as None by SocketConnection; the settings default 1 is None too.
internal enum ProxyType : int
{
    Unset = 0,
    None = 1,
    HTTP = 2,
    SOCKS5 = 3,
}

// A connection that relays a peer's data (SocketConnection, the secure channels).
internal interface IRelayClient
{
    bool Send(byte[] buffer);
    void Disconnect();
}

internal sealed class ClientAcceptedEventArgs : EventArgs
{
    public Socket AcceptedSocket;
}

// AES-256-CBC over the Runtime0 cipher for the datagrams of an encrypted connection.
internal sealed class StreamCipher : IDisposable
{
    private IntPtr encryptor;
    private byte[] key;
    private byte[] iv;

    public StreamCipher(byte[] key, byte[] iv)
    {
        this.key = key;
        this.iv = iv;
        encryptor = NativeAesCipher.CreateEncryptor();
    }

    private void Reset()
    {
        NativeAesCipher.SetKey(encryptor, key, 0, key.Length);
        NativeAesCipher.SetIv(encryptor, iv, 0, iv.Length);
    }

    public byte[] Encrypt(byte[] buffer, int offset, int count)
    {
        lock (this)
        {
            Reset();
            byte[] output = new byte[count + 16 - count % 16];
            int length;
            if (!NativeAesCipher.Encrypt(encryptor, buffer, offset, count, ref output, 0, out length))
            {
                throw new InvalidOperationException();
            }
            return output;
        }
    }

    public byte[] Decrypt(byte[] buffer, int offset, int count)
    {
        lock (this)
        {
            Reset();
            byte[] output = new byte[count];
            int length;
            if (!NativeAesCipher.Decrypt(encryptor, buffer, offset, count, ref output, 0, out length))
            {
                throw new InvalidOperationException();
            }
            byte[] result = new byte[length];
            Buffer.BlockCopy(output, 0, result, 0, length);
            return result;
        }
    }

    public void Dispose()
    {
        if (encryptor != IntPtr.Zero)
        {
            NativeAesCipher.ReleaseEncryptor(encryptor);
            encryptor = IntPtr.Zero;
        }
    }
}

// Opens a socket to the target through an HTTP proxy (ProxySocketFactory) from SocketConnection's credentials:
// Realm/Timeout are the proxy's host and port, Nonce and Password the domain and user, Email the password.
internal sealed class ServerConnector
{
    private HostCredentials credentials;

    public ServerConnector(HostCredentials credentials)
    {
        this.credentials = credentials;
    }

    public Socket Connect()
    {
        string user = string.IsNullOrEmpty(credentials.Nonce) ? credentials.Password : credentials.Nonce + "\\" + credentials.Password;
        return ProxySocketFactory.ConnectViaProxy(credentials.Host, credentials.Port, credentials.Realm, credentials.Timeout, user, credentials.Email);
    }
}

// SOCKS5 (RFC 1928, user/password RFC 1929) connect through the proxy on the given socket.
internal static class Socks5Client
{
    public static void Connect(Socket socket, string proxyHost, int proxyPort, string host, ushort port, string user, string password)
    {
        socket.Connect(DnsResolver.GetHostEntry(proxyHost).AddressList[0], proxyPort);
        bool withLogin = !string.IsNullOrEmpty(user);
        socket.Send(withLogin ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
        byte[] reply = Receive(socket, 2);
        if (reply[0] != 5 || reply[1] == 0xff)
        {
            throw new SocketException((int)SocketError.ConnectionRefused);
        }
        if (reply[1] == 2)
        {
            byte[] name = Encoding.ASCII.GetBytes(user);
            byte[] secret = Encoding.ASCII.GetBytes(password ?? string.Empty);
            byte[] login = new byte[3 + name.Length + secret.Length];
            login[0] = 1;
            login[1] = (byte)name.Length;
            Buffer.BlockCopy(name, 0, login, 2, name.Length);
            login[2 + name.Length] = (byte)secret.Length;
            Buffer.BlockCopy(secret, 0, login, 3 + name.Length, secret.Length);
            socket.Send(login);
            if (Receive(socket, 2)[1] != 0)
            {
                throw new SocketException((int)SocketError.AccessDenied);
            }
        }
        byte[] target = Encoding.ASCII.GetBytes(host);
        byte[] request = new byte[7 + target.Length];
        request[0] = 5;
        request[1] = 1;
        request[3] = 3;
        request[4] = (byte)target.Length;
        Buffer.BlockCopy(target, 0, request, 5, target.Length);
        request[5 + target.Length] = (byte)(port >> 8);
        request[6 + target.Length] = (byte)port;
        socket.Send(request);
        byte[] answer = Receive(socket, 4);
        if (answer[1] != 0)
        {
            throw new SocketException((int)SocketError.ConnectionRefused);
        }
        int rest = answer[3] == 1 ? 6 : answer[3] == 4 ? 18 : Receive(socket, 1)[0] + 2;
        Receive(socket, rest);
    }

    private static byte[] Receive(Socket socket, int count)
    {
        byte[] data = new byte[count];
        int done = 0;
        while (done < count)
        {
            int received = socket.Receive(data, done, count - done, SocketFlags.None);
            if (received <= 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }
            done += received;
        }
        return data;
    }
}
