internal sealed class EntryDescriptor
{
    public ResultCode Mode = ResultCode.Unknown;

    public DwValue Owner;

    public string Title;

    public int Index;

    public int Offset;

    public int Length;
}
