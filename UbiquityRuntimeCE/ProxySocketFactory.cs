/*
 * Opens a Socket to host and port through an HTTP proxy. Under Mono it hands the work to
 * HttpConnectTunnel. Otherwise it sends a WebRequest through a WebProxy that carries the given
 * credentials. It then reads the response stream's non-public properties by reflection to reach
 * the underlying connected Socket. Any exception on that path, including a null userName, returns
 * null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

internal static class ProxySocketFactory
{
	public static Socket ConnectViaProxy(string host, int port, string proxyHost, int proxyPort, string userName, string password)
	{
		Socket result;
		if (Type.GetType("Mono.Runtime") != null)
		{
			return HttpConnectTunnel.Open(host, port, proxyHost, proxyPort, userName, password);
		}
		try
		{
			WebProxy webProxy = new WebProxy(string.Concat(new object[]
			{
				StringResources.GetResourceString(-1190933962),
				proxyHost,
				StringResources.GetResourceString(-1190929111),
				proxyPort
			}));
			WebRequest request = WebRequest.Create(string.Concat(new object[]
			{
				StringResources.GetResourceString(-1190933962),
				host,
				StringResources.GetResourceString(-1190929111),
				port
			}));
			request.Proxy = webProxy;
			request.Method = StringResources.GetResourceString(-1190934012);
			// A name with exactly one backslash is split into domain and user. Any other name,
			// including one with two backslashes, is used whole.
			string[] parts = userName.Split(new char[]
			{
				'\\'
			});
			NetworkCredential networkCredential;
			if (parts.Length == 2)
			{
				networkCredential = new NetworkCredential(parts[1], password, parts[0]);
			}
			else
			{
				networkCredential = new NetworkCredential(userName, password);
			}
			webProxy.Credentials = networkCredential;
			System.Net.WebResponse response = request.GetResponse();
			System.IO.Stream responseStream = response.GetResponseStream();
			// Follows three non-public instance properties, named by string resources, from the
			// response stream down to the Socket. If one of them is missing, the lookup throws and
			// the catch returns null.
			Type type = responseStream.GetType();
			PropertyInfo property = type.GetProperty(StringResources.GetResourceString(-1190933990), BindingFlags.Instance | BindingFlags.NonPublic);
			object value = property.GetValue(responseStream, null);
			Type type2 = value.GetType();
			PropertyInfo property2 = type2.GetProperty(StringResources.GetResourceString(-1190933787), BindingFlags.Instance | BindingFlags.NonPublic);
			object value2 = property2.GetValue(value, null);
			Type type3 = value2.GetType();
			PropertyInfo property3 = type3.GetProperty(StringResources.GetResourceString(-1190933775), BindingFlags.Instance | BindingFlags.NonPublic);
			Socket socket = (Socket)property3.GetValue(value2, null);
			result = socket;
		}
		catch
		{
			result = null;
		}
		return result;
	}
}
