using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// SupportClient's side of the user's requests: the server's replies as HandleServerMessage takes them from the
// link (the requests themselves run against the server stand-in in LiveServerTests and from the main window).
[Collection("program")]
public class ClientMessageTests
{
    private static void Receive(SupportClient client, MessageKind kind, byte[] payload)
    {
        ProgressEventArgs args = new ProgressEventArgs();
        args.Progress.Header.Kind = kind;
        args.Progress.Header.Header = new byte[16];
        args.Progress.Header.Footer = new byte[16];
        args.Progress.Payload = payload;
        client.HandleServerMessage(null, args);
    }

    [Fact]
    public void NewPasswordAssistanceAndLogExportTakeTheServersReplies()
    {
        SupportClient client = SupportClient.Instance;
        List<HostEvent> events = new List<HostEvent>();
        client.Dispatcher = (kind, argument) => { lock (events) events.Add(kind); };

        AnonymousCredentials password = new AnonymousCredentials();
        password.Login = "123456789";
        password.Password = "newpass1";
        Receive(client, MessageKind.AnonymousPasswordChangeReply, RecordSerializer.SerializeObject(password));
        Assert.Equal("newpass1", client.AnonymousPassword);
        Assert.Contains(HostEvent.AccountModeChanged, events);

        ReplyWrapper opened = new ReplyWrapper();
        Receive(client, MessageKind.DeviceOpenRequestAssistanceReply, BinarySerializer.Serialize(opened, false));
        Assert.True(client.AssistanceRequested);
        AssistanceRequestNotify closed = new AssistanceRequestNotify();
        closed.RequestTime = new DateTimeOffset(RecordSerializer.EpochStart, TimeSpan.Zero);
        Receive(client, MessageKind.RequestAssistanceNotify, BinarySerializer.Serialize(closed, false));
        Assert.False(client.AssistanceRequested);

        string path = Path.Combine(Path.GetTempPath(), "ubiquity-export-" + Guid.NewGuid().ToString("N") + ".csv");
        client.RequestConnectionLogs(path, DateTime.Today.AddDays(-7), DateTime.Today.AddDays(1));
        MetaRecord record = new MetaRecord();
        record.Title = "Kitchen";
        record.Author = "123456789";
        record.Summary = "Ubiquity";
        record.Url = "192.0.2.2";
        record.Start = DateTimeOffset.Now;
        record.End = DateTimeOffset.Now;
        RouteDescriptor route = new RouteDescriptor();
        route.Target = DateTimeOffset.Now;
        route.Flags = 1;
        route.Tags = new List<string> { "supervisor alice" };
        record.Tags = new List<RouteDescriptor> { route };
        Bundle bundle = new Bundle();
        bundle.Context = ExportStatus.Confirm;
        bundle.Records = new List<MetaRecord> { record };
        TimedMessage format = new TimedMessage();
        format.Timeout = 1;
        format.Message = "Session of {0}";
        bundle.Entries = new List<TimedMessage> { format };
        Receive(client, MessageKind.ConnectionLogsExportReply, BinarySerializer.Serialize(bundle, false));
        string csv = File.ReadAllText(path);
        Assert.Contains("Kitchen", csv);
        Assert.Contains("Session of supervisor alice", csv);
        Assert.Contains(HostEvent.ConnectionLogsExportReply, events);
    }

    // The role that the server's registration info gives is kept for this hardware only; an altered record
    // leaves the device unlicensed at the next check.
    [Fact]
    public void LicenceRoleIsKeptForThisHardwareAndAnAlteredRecordIsRefused()
    {
        SupportClient client = SupportClient.Instance;
        client.Dispatcher = delegate { };
        UserInfo info = new UserInfo();
        info.Name = "alice";
        info.Role = LicenseType.Basic;
        Receive(client, MessageKind.DeviceRegistrationInfo, RecordSerializer.SerializeObject(info));
        Assert.Equal(LicenseType.Basic, client.LicenseType);
        Assert.Equal(LicenseType.Undefined, LicenseStore.Instance().Load(new byte[] { 1, 2, 3 }));

        string file = Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), "license.dat");
        File.WriteAllLines(file, new[] { ((int)LicenseType.ProR).ToString(), File.ReadAllLines(file)[1] });
        client.LicenseManager.Run();
        Assert.Equal(LicenseType.Undefined, client.LicenseType);
    }
}
