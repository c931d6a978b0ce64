using System;

// The transport behind ShellController's dialogs: the device's server link of SupportClient. Enabling it
// connects, disabling disconnects; Authenticate hands the assistance texts of the dialog to the server.
internal sealed class ServerTransport : TransportBase
{
    private readonly SupportClient client;

    public ServerTransport(SupportClient client)
    {
        this.client = client;
    }

    public override void Connect() { client.ConnectToServer(); }
    public override void Disconnect() { client.DisconnectFromServer(); }
    public override void Start() { Connect(); }
    public override void Stop() { Disconnect(); }
    public override void Reset() { client.RestartConnection(); }
    public override void Dispose() { }

    // What ShellController does not ask of its transport.
    public override void ScheduleSync(string firstId, DateTime startTime, DateTime stopTime, bool abortIfReportStillRunning) { }
    public override void SendCommand(string command) { }
    public override void Flush() { }
    public override void ConfigureMode(bool abortPackageIfNoTags, bool dataOnlyPooled) { }
    public override void Refresh() { }

    public override void Authenticate(bool dataOnlyPooled, string organization, string department, string location)
    {
        client.SendAssistanceMessage(organization ?? string.Empty, department ?? string.Empty, location ?? string.Empty);
    }

    public override void SetEnabled(bool enabled)
    {
        if (enabled)
            Connect();
        else
            Disconnect();
    }
}
