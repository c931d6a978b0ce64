using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The program as a user runs it (its own process, its own settings in a home folder of the test) against the
// server stand-in of stubs/server, driven by the stand-in's commands and by second starts of the program.
public sealed class LiveServer : IDisposable
{
    public readonly string Home = Path.Combine(Path.GetTempPath(), "ubiquity-live-" + Guid.NewGuid().ToString("N"));
    public readonly int Port;
    public readonly List<string> ServerLines = new List<string>();
    public readonly List<string> ProgramLines = new List<string>();
    public bool Connected;
    private readonly Process server;
    private readonly Process program;

    public LiveServer()
    {
        string[] certificate = TransportTests.MakeCertificate("live");
        string trust = Path.Combine(Home, "trust");
        Directory.CreateDirectory(trust);
        File.WriteAllText(Path.Combine(trust, "Security.conf"), "#UbiquityTrustStore\n" + certificate[0]);
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // server 1 answers nowhere, so each connection fails over to server 2
        Settings("qplatform", "Path", Home);
        Settings("truststore", "Path", trust);
        Settings("runtimece", "Server1RegKey", "127.0.0.2", "Server2RegKey", "127.0.0.1", "PortRegKey", Port.ToString(),
            "LogLevelRegKey", Path.Combine(Home, "logs"));
        Directory.CreateDirectory(Path.Combine(Home, "logs"));
        File.WriteAllText(Path.Combine(Home, "logs", "crash_20260101_000000.log"), "13.0.0\nSystem.Exception: earlier crash");
        // an installer's log beside the program: setup_ and 17 characters, then the time it was written
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "setup_UbiquityRuntimeCE20260101_000000.log"), "installed");
        Directory.CreateDirectory(Path.Combine(Home, ".config", "UbiquityRuntimeCE"));
        File.WriteAllText(Path.Combine(Home, ".config", "UbiquityRuntimeCE", "licenses.txt"), "SERIAL-0001\n");
        string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "../../../../.."));
        server = Start(Path.Combine(root, "stubs/server/bin/Debug/net48/UbiquityServerStub.exe"),
            Port + " " + certificate[1] + " " + Path.Combine(Home, "server"), ServerLines, true);
        program = Start(typeof(Program).Assembly.Location, string.Empty, ProgramLines, false);
        WaitFor(ServerLines, "listening", 0);
        WaitFor(ProgramLines, "Platform", 0);
        // later starts find the program by its window, as Program.IsAlreadyRunning does
        for (int waited = 0; waited < 300 && NativeMethods.FindWindow(IntPtr.Zero, LocalizationResources.AppResources.CompanyAndRuntimeName) == IntPtr.Zero; waited++)
            Thread.Sleep(100);
    }

    // Writes a key of the program's registry (Mono keeps it under $HOME/.mono/registry).
    private void Settings(string key, params string[] pairs)
    {
        string folder = Path.Combine(Home, ".mono/registry/CurrentUser/software/ubiquity", key);
        Directory.CreateDirectory(folder);
        string xml = "<values>";
        for (int i = 0; i < pairs.Length; i += 2) xml += "<value name=\"" + pairs[i] + "\" type=\"string\">" + pairs[i + 1] + "</value>";
        File.WriteAllText(Path.Combine(folder, "values.xml"), xml + "</values>");
    }

    // A process under Mono with this test's home folder (registry and data folder).
    private ProcessStartInfo Info(string exe, string arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
        info.UseShellExecute = false;
        info.EnvironmentVariables["HOME"] = Home;
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
        return info;
    }

    private Process Start(string exe, string arguments, List<string> lines, bool stdout)
    {
        ProcessStartInfo info = Info(exe, arguments);
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        Process process = Process.Start(info);
        DataReceivedEventHandler collect = (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        if (stdout) process.OutputDataReceived += collect; else process.ErrorDataReceived += collect;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    // Waits for the (after+1)-th line that holds the text; returns how many lines held it.
    public int WaitFor(List<string> lines, string text, int after, int seconds = 30)
    {
        for (int waited = 0; waited < seconds * 10; waited++)
        {
            lock (lines)
            {
                int count = lines.FindAll(line => line.Contains(text)).Count;
                if (count > after) return count;
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException(text + " did not come:\n" + string.Join("\n", lines.ToArray()));
    }

    public int Count(List<string> lines, string text)
    {
        lock (lines) return lines.FindAll(line => line.Contains(text)).Count;
    }

    public void Command(string line)
    {
        server.StandardInput.WriteLine(line);
        server.StandardInput.Flush();
    }

    // A second start of the program: hands its command line to the running one and ends with its answer.
    public int SecondStart(string arguments)
    {
        using (Process second = Process.Start(Info(typeof(Program).Assembly.Location, arguments)))
        {
            if (!second.WaitForExit(60000)) second.Kill();
            second.WaitForExit();
            return second.ExitCode;
        }
    }

    public void Connect()
    {
        if (Connected) return;
        int registered = Count(ServerLines, "registered ");
        Assert.Equal(0, SecondStart("/connect"));
        WaitFor(ServerLines, "registered ", registered);
        Connected = true;
    }

    public void Dispose()
    {
        foreach (Process process in new[] { program, server })
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }
}

[CollectionDefinition("program")]
public sealed class ProgramCollection { }

[Collection("program")]
public sealed class LiveServerTests : IClassFixture<LiveServer>
{
    private readonly LiveServer live;

    public LiveServerTests(LiveServer live)
    {
        this.live = live;
    }

    // Connect fails over to server 2, registers, delivers the crash log of an earlier run and the setup log, offers the licence
    // serials it keeps (refused), and disconnects.
    [Fact]
    public void ConnectsFailsOverRegistersAndDisconnects()
    {
        live.Connect();
        Assert.True(live.Count(live.ProgramLines, "127.0.0.2") > 0);
        live.WaitFor(live.ServerLines, "<- DeliverCrashLog", 0);
        live.WaitFor(live.ServerLines, "<- DeliverSetupLog", 0);
        Assert.Empty(Directory.GetFiles(Path.Combine(live.Home, "logs"), "crash_*.log"));
        live.Command("account 7");
        live.WaitFor(live.ServerLines, "licence serials refused: SERIAL-0001", 0);
        int disconnected = live.Count(live.ServerLines, "device disconnected");
        Assert.Equal(0, live.SecondStart("/disconnect"));
        live.WaitFor(live.ServerLines, "device disconnected", disconnected);
        live.Connected = false;
    }

    // The anonymous migration moves the device to the server address it is given; a server that no longer
    // knows the device refuses its registration.
    [Fact]
    public void MigratesAndIsRefusedOnceForgotten()
    {
        live.Connect();
        int registered = live.Count(live.ServerLines, "registered ");
        live.Command("migrate localhost");
        live.WaitFor(live.ServerLines, "<- AnonymousMigrationChangeConfigurationReply", 0);
        live.WaitFor(live.ServerLines, "registered ", registered);
        live.WaitFor(live.ProgramLines, "Resolving localhost", 0);
        live.Command("forget");
        live.SecondStart("/disconnect");
        live.SecondStart("/connect");
        live.WaitFor(live.ServerLines, "registration refused: DeviceRegistrationErrorMachineInBlobNotFound", 0);
        File.Delete(Path.Combine(live.Home, ".config", "UbiquityRuntimeCE", "blob.dat"));
        live.SecondStart("/disconnect");
        live.Connected = false;
    }

    // A supervisor connects through the server, starts a device service (a TCP bridge on this machine), is told
    // when it already runs or its port is taken, and is dropped once it goes quiet.
    [Fact]
    public void SupervisorSessionStartsServicesAndIsDroppedWhenQuiet()
    {
        live.Connect();
        live.Command("supervisor alice");
        live.WaitFor(live.ServerLines, "-> supervisor alice: ConnectReply", 0);
        int bridge = live.Port + 1;
        live.Command("service alice start " + bridge + ":127.0.0.1:" + live.Port);
        live.WaitFor(live.ServerLines, "ServerCommand Started " + bridge, 0);
        live.Command("service alice start " + bridge + ":127.0.0.1:" + live.Port);
        live.WaitFor(live.ServerLines, "ServerCommand AlreadyRunning", 0);
        live.Command("service alice start " + live.Port + ":127.0.0.1:" + live.Port);
        live.WaitFor(live.ServerLines, "ServerCommand PortInUse", 0);
        live.Command("quiet alice");
        live.WaitFor(live.ProgramLines, "Supervisor session timed out", 0, 60);
    }
}
