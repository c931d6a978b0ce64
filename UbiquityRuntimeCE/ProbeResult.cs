internal sealed class ProbeResult
{
    public ResultCode Result = ResultCode.Unknown;

    public LinkStatus Status;

    public string ExternalAddress;

    public int ExternalPort;

    public int LocalPort;

    public int ServerPort;
}
