using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LocalizationResources;

// Joins SupportClient to the main window: creates it, hands every HostEvent to the form's thread,
// answers the command lines that later starts forward, and disposes it at exit.
internal sealed class HostContext
{
    public MainForm Form;
    public SupportClient Client;
    public ShellController Shell;

    public void Start(MainForm form)
    {
        Form = form;
        Client = SupportClient.Instance;
        Client.Dispatcher = new TypedHandler(Dispatch);
        MessageHub.GetInstance().CommandLineReceived = HandleCommandLine;
        MessageHub.GetInstance().SetCaption(AppResources.CompanyAndRuntimeName);
        Shell = new ShellController(Form, new ServerTransport(Client));
    }

    // Called from timer and network threads, some inside locks: queued to the form, never waited for.
    private void Dispatch(HostEvent kind, object argument)
    {
        if (kind == HostEvent.RegisterDeviceReply)
        {
            StartProbe();
        }
        // a server that needs a newer client: the update prompt
        if (kind == HostEvent.NotifyErrorMessage && Convert.ToString(argument).StartsWith(StringResources.GetResourceString(-1190922509)))
        {
            Shell.ShowErrorDialogInThread(true);
        }
        MainForm form = Form;
        if (form != null && form.IsHandleCreated && !form.IsDisposed)
        {
            form.BeginInvoke(new TypedHandler(form.OnHostEvent), kind, argument);
        }
    }

    // Probes the servers that the registration named over UDP on the server port; the form shows the result.
    private void StartProbe()
    {
        ServerProbe probe = new ServerProbe(new int[] { ConnectionManager.ActivePort });
        probe.AddResponseHandler(delegate(ProbeResult entry, bool success)
        {
            Logger.LogInfo("Server probe: " + entry.Result + " " + entry.ExternalAddress + ":" + entry.ExternalPort);
            MainForm form = Form;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke(new MethodInvoker(delegate { form.resultLabel.Text = "Server probe: " + entry.Result; }));
        });
        probe.Start();
    }

    // "/flags:N" applies protocol flags, "/connect" and "/disconnect" act on the server link; 0 when all were known.
    public int HandleCommandLine(string[] args)
    {
        int result = 0;
        foreach (string arg in args)
        {
            uint flags;
            if (arg.StartsWith("/flags:") && uint.TryParse(arg.Substring(7), out flags))
                Client.ApplyProtocolFlags(flags);
            else if (arg == "/connect")
                Client.ConnectToServer();
            else if (arg == "/disconnect")
                Client.DisconnectFromServer();
            else
                result = 1;
        }
        return result;
    }

    public void Stop()
    {
        MessageHub.GetInstance().Dispose();
        if (Client != null)
        {
            Client.Dispose();
        }
    }
}

internal sealed class MainForm : Form
{
    private readonly HostContext context;
    internal readonly Label statusLabel = new Label();
    internal readonly Label errorLabel = new Label();
    internal readonly Label deviceLabel = new Label();
    internal readonly Label anonymousLabel = new Label();
    internal readonly Label licenseLabel = new Label();
    internal readonly Label resultLabel = new Label();
    internal readonly Button connectButton = new Button();
    internal readonly Button disconnectButton = new Button();
    internal readonly Button passwordButton = new Button();
    internal readonly Button assistanceButton = new Button();
    internal readonly Button cancelAssistanceButton = new Button();
    internal readonly DateTimePicker exportStart = new DateTimePicker();
    internal readonly DateTimePicker exportEnd = new DateTimePicker();
    internal readonly Button exportButton = new Button();
    internal readonly ListBox sessionList = new ListBox();
    internal readonly Button allowButton = new Button();
    internal readonly Button denyButton = new Button();
    internal readonly Button dropButton = new Button();
    public string ExportPath;

    public MainForm(HostContext context)
    {
        this.context = context;
        Text = AppResources.CompanyAndRuntimeName;
        Icon = AppResources.UbiquityIconCE;
        ClientSize = new Size(460, 490);

        MenuStrip menu = new MenuStrip();
        ToolStripMenuItem settings = new ToolStripMenuItem("Settings");
        settings.DropDownItems.Add("Port...", null, delegate { ShowPortDialog(); });
        settings.DropDownItems.Add("Address ranges...", null, delegate { ShowRangeEditor(); });
        settings.DropDownItems.Add("Security...", null, delegate { ShowSecurityEditor(); });
        settings.DropDownItems.Add(new ToolStripSeparator());
        settings.DropDownItems.Add("Exit", null, delegate { Close(); });
        menu.Items.Add(settings);
        Controls.Add(menu);
        MainMenuStrip = menu;

        Label title = new Label();
        title.Text = Program.RuntimeDisplayName + " " + RuntimeVersion.VersionString;
        title.Font = new Font(Font, FontStyle.Bold);
        Place(title, 10, 34, 440);
        Place(statusLabel, 10, 59, 440);
        Place(errorLabel, 10, 79, 440);
        errorLabel.ForeColor = Color.DarkRed;
        Place(deviceLabel, 10, 99, 440);
        Place(anonymousLabel, 10, 119, 440);
        Place(licenseLabel, 10, 139, 440);

        AddButton(connectButton, "Connect", 10, 164, delegate { context.Client.ConnectToServer(); });
        AddButton(disconnectButton, "Disconnect", 120, 164, delegate { context.Client.DisconnectFromServer(); });
        AddButton(passwordButton, "New password", 230, 164, delegate { context.Client.RequestAnonymousPasswordChange(); });
        AddButton(assistanceButton, "Request assistance", 10, 199, delegate { RequestAssistance(); });
        AddButton(cancelAssistanceButton, "Cancel assistance", 120, 199, delegate { context.Client.RequestCloseAssistance(); });

        Label exportLabel = new Label();
        exportLabel.Text = "Connection logs from / to:";
        Place(exportLabel, 10, 239, 440);
        exportStart.SetBounds(10, 259, 140, 22);
        exportStart.Value = DateTime.Today.AddDays(-7);
        exportEnd.SetBounds(160, 259, 140, 22);
        exportEnd.Value = DateTime.Today.AddDays(1);
        Controls.Add(exportStart);
        Controls.Add(exportEnd);
        AddButton(exportButton, "Export...", 310, 257, delegate { ExportLogs(); });
        Place(resultLabel, 10, 286, 440);

        Label sessionsLabel = new Label();
        sessionsLabel.Text = "Supervisor sessions:";
        Place(sessionsLabel, 10, 309, 440);
        sessionList.SetBounds(10, 329, 330, 150);
        Controls.Add(sessionList);
        AddButton(allowButton, "Allow", 350, 329, delegate { Authorize(true); });
        AddButton(denyButton, "Deny", 350, 364, delegate { Authorize(false); });
        AddButton(dropButton, "Drop", 350, 399, delegate { DropSelected(); });
    }

    private void Place(Label label, int x, int y, int width)
    {
        label.SetBounds(x, y, width, 18);
        Controls.Add(label);
    }

    private void AddButton(Button button, string text, int x, int y, EventHandler click)
    {
        button.Text = text;
        button.SetBounds(x, y, 105, 28);
        button.Click += click;
        Controls.Add(button);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        context.Start(this);
        RefreshView();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        context.Stop();
        base.OnFormClosed(e);
    }

    // Every HostEvent of SupportClient, on the form's thread.
    public void OnHostEvent(HostEvent kind, object argument)
    {
        switch (kind)
        {
            case HostEvent.NotifyErrorMessage:
            case HostEvent.ServerError:
                errorLabel.Text = Convert.ToString(argument);
                context.Client.LastServerError = errorLabel.Text;
                break;
            case HostEvent.SecureChannelCheckError:
                errorLabel.Text = "Certificate check failed: " + (CertificateErrorCode)(int)argument;
                break;
            case HostEvent.DeviceRegistrationErrorReply:
                errorLabel.Text = "Registration refused: " + argument;
                break;
            case HostEvent.ConnectionLogsExportReply:
                resultLabel.Text = ((ExportResult)argument).Status == 0 ? "Export failed" : "Exported to " + ExportPath;
                break;
            case HostEvent.DeviceOpenRequestAssistanceReply:
                resultLabel.Text = ((ReplyWrapper)argument).Reply == 0 ? "Assistance requested" : "Assistance request refused";
                break;
            case HostEvent.DeviceCloseRequestedAssistanceReply:
                resultLabel.Text = "Assistance request: " + ((CloseAssistanceReply)argument).Result;
                break;
            case HostEvent.AnonymousMigrationSuccess:
                resultLabel.Text = "Anonymous migration done";
                break;
        }
        RefreshView();
    }

    public void RefreshView()
    {
        SupportClient client = context.Client;
        if (client == null)
        {
            return;
        }
        global::ConnectionState status = client.ServerConn.ConnectionStatus;
        statusLabel.Text = "Status: " + status;
        deviceLabel.Text = "Device: " + client.DeviceName;
        anonymousLabel.Text = client.IsAnonymous && !string.IsNullOrEmpty(client.AnonymousID)
            ? "Anonymous ID: " + client.AnonymousID + "   Password: " + client.AnonymousPassword
            : client.DeviceID == null ? "Not registered" : "Registered device";
        licenseLabel.Text = "Licence: " + client.LicenseType;
        bool online = status == global::ConnectionState.ConnectedAndValidated;
        connectButton.Enabled = status == global::ConnectionState.Disconnected || status == global::ConnectionState.Failed || status == global::ConnectionState.Undefined;
        disconnectButton.Enabled = !connectButton.Enabled;
        passwordButton.Enabled = online && client.IsAnonymous;
        assistanceButton.Enabled = online && client.CanRequestAssistance && !client.AssistanceRequested;
        cancelAssistanceButton.Enabled = online && client.AssistanceRequested;
        exportButton.Enabled = online;
        object selected = sessionList.SelectedItem;
        sessionList.Items.Clear();
        foreach (PeerSession session in client.GetSessions())
        {
            sessionList.Items.Add(new SessionItem(session));
        }
        SessionItem current = selected as SessionItem;
        for (int i = 0; current != null && i < sessionList.Items.Count; i++)
        {
            if (((SessionItem)sessionList.Items[i]).Session == current.Session) sessionList.SelectedIndex = i;
        }
    }

    internal void RequestAssistance()
    {
        SupportClient client = context.Client;
        if (!client.RequireInfoForAssistanceRequest)
        {
            client.SendAssistanceMessage(string.Empty, string.Empty, string.Empty);
            return;
        }
        using (AssistanceDialog dialog = new AssistanceDialog(delegate (object sender, MessageEventArgs e)
        {
            client.SendAssistanceMessage(e.GetOrganization(), e.GetDepartment(), e.GetLocation());
        }))
        {
            dialog.ShowDialog(this);
        }
    }

    internal void ExportLogs()
    {
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Filter = "CSV|*.csv";
            dialog.FileName = "connections.csv";
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            ExportPath = dialog.FileName;
        }
        context.Client.RequestConnectionLogs(ExportPath, exportStart.Value.Date, exportEnd.Value.Date);
    }

    private PeerSession Selected()
    {
        SessionItem item = sessionList.SelectedItem as SessionItem;
        return item == null ? null : item.Session;
    }

    internal void Authorize(bool granted)
    {
        PeerSession session = Selected();
        if (session == null)
        {
            return;
        }
        AccessAuthorization authorization = new AccessAuthorization();
        authorization.Granted = granted;
        authorization.DeviceId = session.GetDeviceId();
        context.Client.AuthorizeSessionAccess(session.GetDeviceId(), authorization);
    }

    internal void DropSelected()
    {
        PeerSession session = Selected();
        if (session != null)
        {
            context.Client.DropSession(session.GetDeviceId());
        }
    }

    private void ShowPortDialog()
    {
        using (ServerNameDialog dialog = new ServerNameDialog())
        {
            dialog.ShowDialog(this);
        }
    }

    private void ShowRangeEditor()
    {
        using (RouteEditorForm dialog = new RouteEditorForm())
        {
            dialog.SetRanges(SettingsManager.GetInstance().GetEntries());
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                SettingsManager.GetInstance().SaveEntries(dialog.GetRanges());
            }
        }
    }

    private void ShowSecurityEditor()
    {
        string store = TrustStore.GetInstance().GetStorePath();
        using (TrustEditorForm dialog = new TrustEditorForm(Path.Combine(store, RemoteHostRuntime.Resources.UbiCoreStrings.MSMS_SECURITY_FILE_NAME), store))
        {
            dialog.ShowDialog(this);
        }
    }

    private sealed class SessionItem
    {
        public readonly PeerSession Session;

        public SessionItem(PeerSession session)
        {
            Session = session;
        }

        public override string ToString()
        {
            return Session.GetSessionName() + " " + Session.GetEndpoint() + " (" + Session.GetState() + ")";
        }
    }
}
