/// <summary>
/// Two roles with implicit values, Server 0 and Client 1, so default(ConnectionRole) is Server.
/// </summary>
internal enum ConnectionRole
    {
    Server,
    Client,
    }
