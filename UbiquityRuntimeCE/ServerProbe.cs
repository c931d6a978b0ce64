/*
 * Finds which candidate UDP ports a primary server answers on, then classifies the local address
 * mapping through a chain of request and response tests against a primary and a secondary server.
 * Start resolves the local IPv4 addresses and both server addresses, opens one UDP socket and runs
 * DetectServers on a background thread. DetectServers records answering ports in static shared
 * fields, then ProbeMapping walks CheckPrimary, CheckSecondary, CheckPortChange and
 * CheckAlternatePort until one of them reports. Each step bumps transactionId, sends one request,
 * arms an asynchronous receive and polls the responseReceived flag that ReceiveCallback sets
 * through OnResponse. The outcome goes to responseHandler subscribers as a ProbeResult, and the
 * aborted flag stops every step.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Description of ServerProbe.
/// </summary>
internal sealed class ServerProbe
{
    #region Private Vars
    /// <summary>
    /// Receives the final ProbeResult and a success flag. It is called from the detection thread.
    /// </summary>
    private ProbeResponseHandler responseHandler;
    /// <summary>
    /// Receives short progress text, such as "Detecting", and the reason passed to Abort.
    /// </summary>
    private MessageHandler statusHandler;
    private Socket socket;
    private Thread workerThread;
    private byte[] receiveBuffer;
    /// <summary>
    /// Incremented before each request and sent inside it. OnResponse accepts only replies that
    /// carry the current value, so a late reply to an earlier request is ignored.
    /// </summary>
    private int transactionId;
    private string[] localAddresses;
    private IAsyncResult receiveResult;
    /// <summary>
    /// Ports that DetectServers tries, in order.
    /// </summary>
    private int[] candidatePorts;
    /// <summary>
    /// Index 0 holds the primary server's address and index 1 the secondary's. Start fills both.
    /// </summary>
    private string[] serverAddresses;
    /// <summary>
    /// Checked after nearly every blocking step. Once it is true, Report and Fail send nothing
    /// further.
    /// </summary>
    private bool aborted;
    /// <summary>
    /// The reply that CheckPrimary got. CheckPortChange compares against it, and CheckAlternatePort
    /// falls back to it.
    /// </summary>
    private ProcessInfo firstResponse;
    private ProcessInfo lastResponse;
    /// <summary>
    /// Set by OnResponse on the receive-callback thread and polled by the wait loops.
    /// </summary>
    private bool responseReceived;
    /// <summary>
    /// Set when a receive raises SocketException, which lets the wait loops give up before the two
    /// seconds are over.
    /// </summary>
    private bool socketFailed;
    /// <summary>
    /// Server names come from localized resources and may be host names or literal addresses.
    /// </summary>
    public static string PrimaryServerName = LocalizationResources.AppResources.NTServer1;
    public static string SecondaryServerName = LocalizationResources.AppResources.NTServer2;
    /// <summary>
    /// A static lock that serializes DetectServers across all instances, because foundPorts and
    /// foundPortCount are static and shared.
    /// </summary>
    private static Object syncRoot = new Object();
    /// <summary>
    /// Ports that answered during the latest detection, in the order tried, with room for three
    /// entries.
    /// </summary>
    private static int[] foundPorts = new int[3];
    private static int foundPortCount = 0;
    #endregion
    #region Public Methods
    /// <summary>
    /// Only stores the ports and allocates the 1024-byte receive buffer. Nothing is sent until
    /// Start.
    /// </summary>
    public ServerProbe(int[] ports)
    {
        candidatePorts = ports;
        serverAddresses = new string[2];
        receiveBuffer = new byte[1024];
    }

    /// <summary>
    /// These subscription methods lock the instance, so concurrent adds and removes don't lose
    /// handlers.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void AddResponseHandler(ProbeResponseHandler handler)
    {
        responseHandler += handler;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void RemoveResponseHandler(ProbeResponseHandler handler)
    {
        responseHandler -= handler;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void AddStatusHandler(MessageHandler handler)
    {
        statusHandler += handler;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void RemoveStatusHandler(MessageHandler handler)
    {
        statusHandler -= handler;
    }

    /// <summary>
    /// Reads the first slot without checking foundPortCount. It holds 0 until some detection has
    /// recorded a port.
    /// </summary>
    public static int GetFoundPort()
    {
        return foundPorts[0];
    }

    /// <summary>
    /// Seconds into the current hour plus 24000, so the range is 24000 through 27599. At 10:34:56
    /// it gives 34*60+56+24000 = 26096.
    /// </summary>
    public int GetTimeToken()
    {
        return (DateTime.Now.Minute * 60) + DateTime.Now.Second + 24000;
    }
    #endregion
    #region Protected Methods
    /// <summary>
    /// Sends a request to the primary server on each candidate port and waits up to two seconds for
    /// a matching reply. Ports that answer are appended; the rest are not retried. syncRoot is
    /// released before ProbeMapping runs.
    /// </summary>
    private void DetectServers()
    {
        lock (syncRoot)
        {
            foundPortCount = 0;
            Logger.LogInfo("Determine PCP Server Support ...");
            for (int i = 0; i < candidatePorts.Length; i++)
            {
                if (aborted)
                    return;
                transactionId += 1;
                responseReceived = false;
                try { SendRequest(serverAddresses[0], candidatePorts[i], serverAddresses[0], candidatePorts[i]); }
                catch { return; }
                if (aborted)
                    return;
                BeginReceive();
                if (aborted)
                    return;
                // Polls every 20 ms until 2000 ms of tick count have passed, which is about 100
                // checks.
                int Interval = 2000;
                int StartTimeTKCount = NetUtil.GetTickCount();
                while (NetUtil.GetTickCount() - StartTimeTKCount < Interval)
                {
                    Thread.Sleep(20);
                    if (aborted)
                        return;
                    if (responseReceived)
                    {
                        foundPorts[foundPortCount] = candidatePorts[i]; foundPortCount++;
                        break;
                    }
                }
            }
            // Joins the found ports with commas, so ports 5000 and 5001 give "PCP Servers
            // Enabled:5000,5001".
            string PcpServers = "PCP Servers Enabled:";
            for (int i = 0; i < foundPortCount; i++)
                PcpServers += foundPorts[i] + ((i == foundPortCount - 1) ? string.Empty : ",");
            Logger.LogInfo(PcpServers);
        }
        // An abort during detection skips classification entirely, and no result is reported.
        if (aborted) return;
        ProbeMapping();
    }
    /// <summary>
    /// With no answering port the outcome is SvrNoResponse. Otherwise classification starts at
    /// CheckPrimary, and the socket is closed after either path.
    /// </summary>
    private void ProbeMapping()
    {
        if (foundPortCount == 0)
            ReportNoResponse();
        else CheckPrimary();
        CloseSocket();
    }
    /// <summary>
    /// Drops the result after an abort. Otherwise it closes the socket first, then calls every
    /// responseHandler subscriber.
    /// </summary>
    private void Report(ProbeResult entry, bool success)
    {
        if (aborted)
            return;
        CloseSocket();
        if (responseHandler != null)
            responseHandler(entry, success);
    }

    /// <summary>
    /// Repeats the request on the first found port, and the reply becomes firstResponse. With fewer
    /// than three ports found it reports PCPsvrstatus at once. With three, an external address
    /// equal to a local address leads to ReportDirect, and any other address leads to
    /// CheckSecondary. A timeout or socket failure reports SvrNoResponse.
    /// </summary>
    private void CheckPrimary()
    {
        if (aborted)
            return;
        transactionId += 1;
        responseReceived = false;
        SendRequest(serverAddresses[0], foundPorts[0], serverAddresses[0], foundPorts[0]);
        if (statusHandler != null)
            statusHandler("PCP Connected");
        BeginReceive();
        int Interval = 2000;
        int StartTimeTKCount = NetUtil.GetTickCount();
        while (NetUtil.GetTickCount() - StartTimeTKCount < Interval)
        {
            Thread.Sleep(20);
            if (aborted)
                return;
            if (responseReceived)
            {
                firstResponse = lastResponse;
                if (foundPortCount < 3)
                {
                    ProbeResult entry = new ProbeResult();
                    try
                    {
                        entry.ExternalAddress = lastResponse.ExternalIPAddress;
                        entry.ExternalPort = lastResponse.ExternalPort;
                        entry.Result = ResultCode.PCPsvrstatus;
                        entry.Status = LinkStatus.CONNECTED;
                        // Any exception while building the result returns without reporting
                        // anything.
                        entry.LocalPort = GetPort(socket.LocalEndPoint.ToString());
                        entry.ServerPort = foundPorts[0];
                    }
                    catch { return; }
                    Report(entry, true);
                    return;
                }
                foreach (string localAddress in localAddresses)
                {
                    if (localAddress == lastResponse.ExternalIPAddress)//Address Match
                    {
                        ReportDirect();
                        return;
                    }
                }
                CheckSecondary();
                return;
            }
            if (aborted)
                return;
            if (socketFailed) break;
        }
        ReportNoResponse();
    }
    /// <summary>
    /// Reported with success set to true, even though no server answered.
    /// </summary>
    private void ReportNoResponse()
    {
        ProbeResult entry = new ProbeResult();
        entry.Status = LinkStatus.CONNECTED;
        entry.Result = ResultCode.SvrNoResponse;
        Report(entry, true);
    }
    private void ReportDirect()
    {
        if (aborted)
            return;
        ProbeResult entry = new ProbeResult();
        entry.ExternalAddress = lastResponse.ExternalIPAddress;
        entry.ExternalPort = lastResponse.ExternalPort;
        entry.Status = LinkStatus.CONNECTED;
        entry.Result = ResultCode.sNAT;
        entry.LocalPort = GetPort(socket.LocalEndPoint.ToString());
        entry.ServerPort = foundPorts[0];
        Report(entry, true);
    }
    private int GetPort(string endPointText)
    {
        var parts = endPointText.ToString().Split(new char[1] { ':' });
        foreach (string part in parts)
        {
            int port = Int32.Parse(parts[1]);
            return port;
        }
        return 0;
    }
    /// <summary>
    /// Sends to the primary on the first found port but names the secondary address as the target.
    /// A reply reports pNAT, a socket failure gives Fail(1), and a timeout moves on to
    /// CheckPortChange.
    /// </summary>
    private void CheckSecondary()
    {
        if (aborted)
            return;
        transactionId += 1;
        responseReceived = false;
        SendRequest(serverAddresses[0], foundPorts[0], serverAddresses[1], foundPorts[0]);
        if (statusHandler != null)
            statusHandler("STUN Request");
        BeginReceive();
        int Interval = 2000;
        int StartTimeTKCount = NetUtil.GetTickCount();
        while (NetUtil.GetTickCount() - StartTimeTKCount < Interval)
        {
            Thread.Sleep(20);
            if (aborted)
                return;
            if (responseReceived)
            {
                try
                {
                    ProbeResult entry = new ProbeResult();
                    entry.ExternalAddress = lastResponse.ExternalIPAddress;
                    entry.ExternalPort = lastResponse.ExternalPort;
                    entry.Result = ResultCode.pNAT;
                    entry.Status = LinkStatus.CONNECTED;
                    entry.LocalPort = GetPort(socket.LocalEndPoint.ToString());
                    entry.ServerPort = foundPorts[0];
                    Report(entry, true);
                }
                catch { }
                return;
            }
            if (aborted)
                return;
            if (socketFailed) { Fail(1); return; }
        }
        CheckPortChange();
    }
    /// <summary>
    /// Sends straight to the secondary server. A reply whose external address or port differs from
    /// firstResponse reports PCPsvrstatus; if both match, CheckAlternatePort runs. A timeout or
    /// socket failure ends in Fail(2).
    /// </summary>
    private void CheckPortChange()
    {
        if (aborted)
            return;
        transactionId += 1;
        responseReceived = false;
        if (statusHandler != null)
            statusHandler("Change Port");
        SendRequest(serverAddresses[1], foundPorts[0], serverAddresses[1], foundPorts[0]);
        if (aborted)
            return;
        BeginReceive();
        int Interval = 2000;
        int StartTimeTKCount = NetUtil.GetTickCount();
        while (NetUtil.GetTickCount() - StartTimeTKCount < Interval)
        {
            Thread.Sleep(20);
            if (aborted)
                return;

            if (responseReceived)
            {
                if (lastResponse.ExternalIPAddress != firstResponse.ExternalIPAddress || lastResponse.ExternalPort != firstResponse.ExternalPort)
                {
                    ProbeResult entry = new ProbeResult();
                    entry.ExternalAddress = lastResponse.ExternalIPAddress;
                    entry.ExternalPort = lastResponse.ExternalPort;
                    entry.Status = LinkStatus.CONNECTED;
                    entry.Result = ResultCode.PCPsvrstatus;
                    entry.LocalPort = GetPort(socket.LocalEndPoint.ToString());
                    entry.ServerPort = foundPorts[0];
                    Report(entry, true);
                    return;
                }
                else CheckAlternatePort();
                return;
            }
            if (aborted)
                return;
            if (socketFailed) break;
        }
        Fail(2);
    }
    /// <summary>
    /// Sends to the secondary on the second found port, with the first found port as the target
    /// port. A reply gives CfQOS and a socket failure gives Fail(3). A timeout reports CfNOAT using
    /// the mapping from firstResponse.
    /// </summary>
    private void CheckAlternatePort()
    {
        if (aborted)
            return;
        transactionId += 1;
        responseReceived = false;
        // foundPorts[1] is filled here because this chain is only reached after CheckPrimary saw
        // three found ports.
        SendRequest(serverAddresses[1], foundPorts[1], serverAddresses[1], foundPorts[0]);
        if (aborted)
            return;
        BeginReceive();
        int Interval = 2000;
        int StartTimeTKCount = NetUtil.GetTickCount();
        while (NetUtil.GetTickCount() - StartTimeTKCount < Interval)
        {
            Thread.Sleep(20);
            if (aborted)
                return;
            if (responseReceived)
            {
                ProbeResult entry = new ProbeResult();
                entry.ExternalAddress = lastResponse.ExternalIPAddress;
                entry.ExternalPort = lastResponse.ExternalPort;
                entry.Status = LinkStatus.CONNECTED;
                entry.Result = ResultCode.CfQOS;
                entry.LocalPort = GetPort(socket.LocalEndPoint.ToString());
                entry.ServerPort = foundPorts[0];
                Report(entry, true);
                return;
            }
            if (aborted)
                return;
            if (socketFailed) { Fail(3); return; }
        }
        ProbeResult fallback = new ProbeResult();
        fallback.ExternalAddress = firstResponse.ExternalIPAddress;
        fallback.ExternalPort = firstResponse.ExternalPort;
        fallback.Status = LinkStatus.CONNECTED;
        fallback.Result = ResultCode.CfNOAT;
        fallback.LocalPort = GetPort(socket.LocalEndPoint.ToString());
        fallback.ServerPort = foundPorts[0];
        Report(fallback, true);
    }
    /// <summary>
    /// Logs the code and reports INVALIDSvr with success set to false. The codes mark the failing
    /// step: 1 secondary, 2 port change, 3 alternate port, 4 send, 5 receive setup.
    /// </summary>
    private void Fail(int errorCode)
    {
        if (aborted)
            return;
        Logger.LogError("No PCP message found, error = " + errorCode);
        ProbeResult entry = new ProbeResult();
        entry.Result = ResultCode.INVALIDSvr;
        Report(entry, false);
        CloseSocket();
    }
    /// <summary>
    /// Runs on the receive-callback thread.
    /// </summary>
    private void OnResponse(ProcessInfo response)
    {

        if (response.TransactionID != transactionId)
            return;
        lastResponse = response;
        responseReceived = true;
    }
    /// <summary>
    /// The packet is the RecordSerializer.TertiaryBuffer prefix, then message type 1 as two bytes
    /// from BitConverter in machine byte order, then the serialized header. Any exception reports
    /// Fail(4) unless already aborted, then sets aborted, which stops the caller's wait loop.
    /// </summary>
    private void SendRequest(string serverAddress, int serverPort, string targetAddress, int targetPort)
    {
        IPEndPoint endPoint = null;
        try
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Parse(serverAddress), serverPort);
            endPoint = remote;
            PacketHeader header;
            header = new PacketHeader();
            string address = targetAddress.ToString();
            header.TargetAddress = address;
            header.TargetPort = targetPort;
            header.TransactionID = transactionId;
            byte[] payload = RecordSerializer.SerializeObject(header);
            byte[] messageType = BitConverter.GetBytes((ushort)1);
            byte[] packet = new byte[RecordSerializer.TertiaryBuffer.Length + messageType.Length + payload.Length];
            Array.Copy(RecordSerializer.TertiaryBuffer, packet, RecordSerializer.TertiaryBuffer.Length);
            Array.Copy(messageType, 0, packet, RecordSerializer.TertiaryBuffer.Length, messageType.Length);
            Array.Copy(payload, 0, packet, RecordSerializer.TertiaryBuffer.Length + messageType.Length, payload.Length);
            Logger.LogInfo("Connect to Remote Host: PCP Request " + serverAddress + ":" + serverPort + " " + targetAddress + ":" + targetPort);
            if (AddressFilter.Instance().IsUbiquityRouter())
            {
                AddressFilter.Instance().IsAddressInPrimaryNetwork(endPoint.Address);
            }
            socket.SendTo(packet, endPoint);
        }
        catch
        {
            if (!aborted)
                Fail(4);
            aborted = true;
        }
    }
    /// <summary>
    /// Arms a single asynchronous receive from any sender into receiveBuffer. A failure to arm it
    /// reports Fail(5) unless already aborted.
    /// </summary>
    private void BeginReceive()//Set Recieve From On Main UDP Listening Socket
    {
        EndPoint ep = (EndPoint)new IPEndPoint(IPAddress.Any, 0);
        try
        {

            receiveResult = socket.BeginReceiveFrom(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, ref ep, new AsyncCallback(ReceiveCallback), 0);
        }
        catch
        {
            if (!aborted)
                Fail(5);
        }
    }
    /// <summary>
    /// Datagrams no longer than the prefix, or not starting with it, are skipped and the receive is
    /// re-armed. For type 2, the bytes after the prefix and type are deserialized: a 60-byte
    /// datagram with a 10-byte prefix yields 48 bytes. Receiving goes on until a matching reply
    /// sets responseReceived.
    /// </summary>
    private void ReceiveCallback(IAsyncResult result)//Event Callback From Set Recieve
    {
        EndPoint ep;
        int received = 0;
        int index = 0;
        if (socket == null)
            return;
        try
        {
            ep = (EndPoint)new IPEndPoint(IPAddress.Any, 0);
            received = socket.EndReceiveFrom(result, ref ep);
            if (received > RecordSerializer.TertiaryBuffer.Length)
            {
                for (index = 0; index < RecordSerializer.TertiaryBuffer.Length; index++)
                {
                    if (receiveBuffer[index] != RecordSerializer.TertiaryBuffer[index])
                    {
                        BeginReceive();
                        return;
                    }
                }
                ushort messageType = BitConverter.ToUInt16(receiveBuffer, RecordSerializer.TertiaryBuffer.Length);//header processing
                if (messageType == 2)//Server Response to Request
                {
                    Logger.LogInfo("Processing Received PCP Message");
                    ProcessInfo response = RecordSerializer.DeserializeRange<ProcessInfo>(receiveBuffer, RecordSerializer.TertiaryBuffer.Length + 2, received - RecordSerializer.TertiaryBuffer.Length - 2);
                    // A FormatException re-arms the receive. ObjectDisposedException and
                    // NullReferenceException, raised after CloseSocket, end receiving quietly.
                    OnResponse(response);
                }
            }
            if (!responseReceived)
                BeginReceive();
        }
        catch (FormatException) { BeginReceive(); }
        catch (ObjectDisposedException) { }
        catch (NullReferenceException) { }
        catch (SocketException se)
        {
            // A socket error stops further receives and lets the waiting step give up early.
            socketFailed = true;
            if (!aborted)
                Logger.LogError("PCP Event Exception:" + se.Message);
        }
    }
    /// <summary>
    /// Clears the socket field under a lock on the old socket object and ignores shutdown and close
    /// errors. Later callbacks see null and return.
    /// </summary>
    private void CloseSocket()
    {
        Socket lockTarget = null;
        if (socket != null)
        {
            Socket current = socket;
            lockTarget = current;
            lock (lockTarget)
            {
                if (socket != null)
                {
                    try
                    {
                        if (socket.Connected)
                            socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try { socket.Close(); }
                    catch { }
                    socket = null;
                }
            }
            socket = null;
        }
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Resets the abort and failure flags and opens a new UDP socket. It gathers IPv4 local
    /// addresses in two passes, counting first and then filling. Each server name is resolved
    /// unless it is already an address. A failed resolution calls Abort, so the worker still starts
    /// but returns at its first aborted check without reporting.
    /// </summary>
    public void Start()
    {
        if (statusHandler != null)
            statusHandler("Detecting");
        CloseSocket();
        aborted = false;
        socketFailed = false;
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        IPHostEntry hostEntry = DnsResolver.GetHostEntry(Dns.GetHostName());
        int count = 0;
        foreach (IPAddress address in hostEntry.AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
                count++;
        }
        localAddresses = new string[count];
        count = 0;
        foreach (IPAddress address in hostEntry.AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
                localAddresses[count++] = address.ToString();
        }
        try
        {
            if (NetUtil.IsIPAddress(PrimaryServerName))
                serverAddresses[0] = PrimaryServerName;
            else
            {
                IPHostEntry primaryEntry = DnsResolver.GetHostEntry(PrimaryServerName);
                // Only the first resolved address is used.
                serverAddresses[0] = primaryEntry.AddressList[0].ToString();
            }
        }
        catch
        {
            Abort("Discover DNS Server Failed:" + PrimaryServerName);
        }
        try
        {
            if (NetUtil.IsIPAddress(SecondaryServerName))
                serverAddresses[1] = SecondaryServerName;
            else
            {
                IPHostEntry secondaryEntry = DnsResolver.GetHostEntry(SecondaryServerName);
                serverAddresses[1] = secondaryEntry.AddressList[0].ToString();
            }
        }
        catch { Abort("Discover DNS Server Failed:" + SecondaryServerName); }
        StartDetectThread();
    }
    private void StartDetectThread()
    {
        // The worker is a background thread, so it doesn't keep the process alive.
        workerThread = new Thread(new ThreadStart(DetectServers));
        workerThread.IsBackground = true;
        workerThread.Start();
    }
    public void Stop()
    {
        Abort("Cancelled");
    }
    /// <summary>
    /// Sets aborted first so the worker stops at its next check, passes the reason to status
    /// subscribers, then closes the socket, which ends pending receives.
    /// </summary>
    public void Abort(string reason)
    {
        aborted = true;
        if (statusHandler != null)
            statusHandler(reason);
        CloseSocket();
    }
    #endregion
}
