using System;
using System.IO;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Microsoft.WindowsCE.Forms;

internal enum ControlMessageType : int { CommandLine = 1, Result = 2 }

// The program's message window: other processes of the program find it by its caption, the forwarded
// command lines arrive here, and the router's bus receives its commands through it.
internal sealed class MessageHub : MessageWindow
{
    private static readonly object syncRoot = new object();
    private static MessageHub instance;
    public static string BusCaption = "UbiquityBus";
    public Func<string[], int> CommandLineReceived;

    public static MessageHub GetInstance()
    {
        lock (syncRoot)
        {
            if (instance == null) instance = new MessageHub();
            return instance;
        }
    }

    public uint GetRefreshMessageId() { return 0xC101; }

    public new IntPtr Hwnd() { return base.Hwnd; }

    public void SetCaption(string caption) { Text = caption; }

    public void SendBusCommand(BusCommand command, IntPtr value) { PostBusCommand(command, value); }

    // Posts a command to the router's bus window, where one runs.
    public void PostBusCommand(BusCommand command, IntPtr value)
    {
        IntPtr bus = FindWindow(BusCaption);
        if (bus != IntPtr.Zero)
        {
            Message message = Message.Create(bus, (int)command, new IntPtr((int)command), value);
            PostMessage(ref message);
        }
    }

    public static string CommandLineFile(IntPtr sender)
    {
        return Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), "commandline-" + sender.ToInt32() + ".txt");
    }

    protected override void WndProc(ref Message message)
    {
        if (message.Msg != (int)GetRefreshMessageId() || message.WParam.ToInt32() != (int)ControlMessageType.CommandLine)
        {
            return;
        }
        int code = 1;
        try
        {
            string file = CommandLineFile(message.LParam);
            string[] args = File.ReadAllLines(file);
            File.Delete(file);
            Func<string[], int> handler = CommandLineReceived;
            code = handler == null ? 1 : handler(args);
        }
        catch (Exception exception)
        {
            Logger.LogException(exception);
        }
        Message reply = Message.Create(message.LParam, (int)GetRefreshMessageId(), new IntPtr((int)ControlMessageType.Result), new IntPtr(code));
        PostMessage(ref reply);
    }
}

// The second start of the program: hands its command line to the running instance and ends with its answer.
internal sealed class CommandLineHost
{
    private static CommandLineHost instance;
    public static int TimeoutSeconds = 30;
    private TimeoutMessageWindow window;
    private Control invoker;
    private int exitCode = -1;

    public static CommandLineHost GetInstance()
    {
        if (instance == null) instance = new CommandLineHost();
        return instance;
    }

    public void SendCommandLine(string[] args)
    {
        window = new TimeoutMessageWindow(this);
        invoker = new Control();
        invoker.CreateControl();
        IntPtr target = NativeMethods.FindWindow(IntPtr.Zero, LocalizationResources.AppResources.CompanyAndRuntimeName);
        Directory.CreateDirectory(SettingsStore.GetInstance().GetDataDirectory());
        File.WriteAllLines(MessageHub.CommandLineFile(window.GetWindowHandle()), args);
        Message message = Message.Create(target, (int)MessageHub.GetInstance().GetRefreshMessageId(), new IntPtr((int)ControlMessageType.CommandLine), window.GetWindowHandle());
        MessageWindow.PostMessage(ref message);
    }

    // Waits for the running instance's answer; -1 when none came in time.
    public int WaitForExitCode()
    {
        window.StartTimer(TimeoutSeconds);
        Application.Run();
        window.Dispose();
        return exitCode;
    }

    public void OnTimeout()
    {
        Application.ExitThread();
    }

    public void HandleControlMessage(ControlMessageType type, IntPtr value)
    {
        if (type == ControlMessageType.Result)
        {
            exitCode = value.ToInt32();
            invoker.BeginInvoke(new MethodInvoker(Application.ExitThread));
        }
    }
}
