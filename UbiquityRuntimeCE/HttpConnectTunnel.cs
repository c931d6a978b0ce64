using System;
using System.Net.Sockets;
using System.Text;

// The HTTP CONNECT tunnel that ProxySocketFactory gets from the framework's WebRequest on the device. Under Mono
// WebRequest goes around a proxy for loopback targets and keeps its socket under other names, so the tunnel is
// asked for here directly (Basic credentials when a user is given).
internal static class HttpConnectTunnel
{
    public static Socket Open(string host, int port, string proxyHost, int proxyPort, string userName, string password)
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            socket.Connect(DnsResolver.GetHostEntry(proxyHost).AddressList[0], proxyPort);
            string target = host + ":" + port;
            string request = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
            if (!string.IsNullOrEmpty(userName))
            {
                string[] parts = userName.Split('\\');
                string login = parts[parts.Length - 1] + ":" + password;
                request += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login)) + "\r\n";
            }
            socket.Send(Encoding.ASCII.GetBytes(request + "\r\n"));
            StringBuilder reply = new StringBuilder();
            byte[] one = new byte[1];
            while (!reply.ToString().EndsWith("\r\n\r\n") && socket.Receive(one) == 1)
            {
                reply.Append((char)one[0]);
            }
            string[] status = reply.ToString().Split(' ');
            if (status.Length < 2 || status[1] != "200")
            {
                socket.Close();
                return null;
            }
            return socket;
        }
        catch (SocketException)
        {
            socket.Close();
            return null;
        }
    }
}
